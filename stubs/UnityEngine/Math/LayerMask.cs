// Stand-in for UnityEngine's LayerMask (Unity is not available here): a 32-bit layer mask over a layer name table the start fills.
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] layerNames = new string[32];

		private int bits;

		public int value { get { return bits; } set { bits = value; } }

		public static implicit operator int(LayerMask mask) { return mask.bits; }
		public static implicit operator LayerMask(int intVal) { LayerMask mask = default; mask.bits = intVal; return mask; }

		/// <summary>Stand-in only: sets the project's name for a layer (0..31), as Unity's Tags and Layers settings would.</summary>
		public static void SetLayerNameStandIn(int layer, string name)
		{
			layerNames[layer] = name;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < 32; i++)
			{
				if (layerNames[i] == layerName) return i;
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
