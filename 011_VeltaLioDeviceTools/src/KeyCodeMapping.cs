/*
 * Holds a device key-code table keyed by string and looks codes up by virtual key. GetKeyCode
 * builds a virtual-key index from the table's values on first use. Entries added to mapping after
 * that first call are not seen. Two entries sharing a virtual key make Dictionary.Add throw.
 */
using System.Collections.Generic;
using System.Linq;
namespace VeltaLio.Device.Tools
{
	public class KeyCode
	{
		public int keycode;
		public int scancode;
		public int virtualkey;
		public override string ToString()
		{
			return $"keycode:{keycode}, scancode:{scancode}, virtualkey:{virtualkey}";
		}
	}
	public class KeyCodeMapping
	{
		public string version;
		public string make;
		public string model;
		public string os;
		public Dictionary<string, KeyCode> mapping = new Dictionary<string, KeyCode>();
		Dictionary<int, KeyCode> internalMapping = new Dictionary<int, KeyCode>();
		public int GetKeyCode(int virtualKey)
		{
			if (internalMapping.Count == 0)
			{
				foreach (var v in mapping.Values)
				{
					internalMapping.Add(v.virtualkey, v);
				}
			}
			KeyCode code;
			if (!internalMapping.TryGetValue(virtualKey, out code))
			{
				// An unknown virtual key gives -1 instead of throwing.
				return -1;
			}
			return code.keycode;
		}
		public override string ToString()
		{
			return $"version:{version}, make:{make}, model:{model}, os:{os}, mapping:[{string.Join(",", mapping.Select(kv => $"{kv.Key}:{kv.Value}"))}]";
		}
	}
}
