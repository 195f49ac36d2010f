/*
 * Stores which driving or game action a UI button triggers, together with private slots for a
 * Button and its base sprite state, image and colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonHitFeedback : MonoBehaviour {
	
	public enum Action {
		STEER_LEFT,
		STEER_RIGHT,
		BRAKE_FULL,
		BRAKE_LEFT,
		BRAKE_RIGHT,
		ACCELERATE,
		CHANGE_CAMERA,
		RESET_TO_TRACK,
		FIRE_WEAPON_1,
	};

	public ButtonHitFeedback.Action m_onAction;
	private Button m_button;
	private SpriteState m_baseSpriteState;
	private Sprite m_baseImage;
	private ColorBlock m_baseColour;
}
