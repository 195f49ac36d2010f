// Stand-in for UnityEngine.LayerMask: layer names from a fixed table (Unity's built-in layers and the game's Track_Layer).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_names = new string[32];

		/// <summary>
		/// Unity reads project layer settings; here only these six names resolve.
		/// </summary>
		static LayerMask()
		{
			s_names[0] = "Default";
			s_names[1] = "TransparentFX";
			s_names[2] = "Ignore Raycast";
			s_names[4] = "Water";
			s_names[5] = "UI";
			s_names[8] = "Track_Layer";
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_names.Length; i++)
			{
				if (s_names[i] != null && s_names[i] == layerName)
					return i;
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			if (layerNames == null)
				return 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
