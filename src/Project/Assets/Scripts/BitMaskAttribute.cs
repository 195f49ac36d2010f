/*
 * Attribute for a bit-mask field, holding the Type passed to it.
 */
using UnityEngine;
using System;

public class BitMaskAttribute : PropertyAttribute {
	public Type propType;
	public BitMaskAttribute( Type aType ){
		propType = aType;
	}
}
