using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif // UNITY_EDITOR

using System;
using System.Collections.Generic;

					  [PropertyFlags(PropertyFlags.PF_SAVE)]
	public class BMList {
		public	List<BMEntry>								items = new List<BMEntry>();
		public	DateTime m_outOfDateCheckValue;
	}
