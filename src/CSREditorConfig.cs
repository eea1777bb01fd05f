/*
 * Component holding a command list flagged for saving, plus a folder constant and a file name
 * built from it.
 */
using UnityEngine;

public class CSREditorConfig : MonoBehaviour
{
	public const string CSR_EDITOR_SAVE_PATH = "CSR/";
	public const string CSR_EDITOR_SAVE_FILE_FULL_NAME = CSR_EDITOR_SAVE_PATH + "CSRCommands.xml";

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public CSRCommandList	m_csrCommandList = new CSRCommandList();
}
