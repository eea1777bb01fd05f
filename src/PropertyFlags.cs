using System;

public enum PropertyFlags
{
	// General Flags
	PF_NONE = 0,			 // No Flags
	/// <summary>
	/// PF_SAVE and PF_PUBLIC have the same comment, but they are separate bits.
	/// </summary>
	PF_SAVE = 1,             // Setting will be saved
	PF_COPY = 2,             // Setting will be copied
	PF_PUBLIC = 4,           // Setting will be saved
	PF_TRANSMIT = 8,         // Setting will be transmitted to other computers
    PF_PERSIST = 16,        // Setting will be persisted
    PF_DEPRECATED = 32,     // Setting won't be shown in the editor for dump data

	PF_NOSCRIPT = 64,	   // No scripting should be allowed on this square
	PF_DELTA_SAVE = 128,
    PF_BINARY = 256,        // Setting will be saved as binary in the Bitfield
	PF_WIDESTRING = 512,
    PF_REPLICATE = 1024,     //Replicate this variable to a remote client if it is the server
    PF_CLIENT = 2048,     //This variable will be replicated as local on the client
	PF_INTERNAL = 4096,          // Framework data, not set up by hand
	PF_AUTHOUR_DEFINED = 8192,   // Data an author builds in the editor
	PF_EDITOR_VIEW = 16384,      // Shown in the editor
	PF_EDIT_MODIFY = 32768,      // Can be changed in the editor

	/// <summary>
	/// The default is saved, copied and public.
	/// </summary>
	PF_DEFAULT = PF_SAVE | PF_COPY | PF_PUBLIC,
    PF_REPLICATE_CLIENT = PF_REPLICATE | PF_CLIENT | PF_PUBLIC,
    /// <summary>
    /// This and PF_REPLICATE_SERVER_PRIVATE differ only in the PF_PUBLIC bit.
    /// </summary>
    PF_REPLICATE_SERVER = PF_REPLICATE | PF_PUBLIC,                //Replicate this variable to a remote client if it is the server
	PF_REPLICATE_SERVER_PRIVATE = PF_REPLICATE,                //Replicate this variable to a remote client if it is the server
	PF_REPLICATE_CLIENT_PRIVATE = PF_REPLICATE | PF_CLIENT,           //This variable will be replicated as local on the client

	// Editor Flags
	PF_NOEDIT = 65536, // No Editing will be allowed on this square.  Hide it from W.Studio
	PF_FILENAME = 131072,  // This string is a filename
	PF_COLOR = 262144,  // This Vector3 value is a RBG color
	PF_RANGE = 524288,  // Range of values can be used for this value {Range(x,y) }
	PF_BITS = 1048576,  // This integer value is Bit values
	PF_ENUM = 2097152,  // This is an enum value, Must be used in conjunction with PF_BITS
	PF_LOCALIZED = 4194304,  // This is a localized value
	PF_STRINGKEY = 8388608,  // This is a string key to be looked up in the string values sub-object
	PF_OBJECTID = 16777216,  // This is an objectid
	PF_REFERENCEID = 33554432, // This is a referenceid
	PF_RADIANS = 67108864, // This is a degree field
	PF_NAME = 134217728,
	PF_NAMEREF = 268435456,
	PF_OVERRIDE = 536870912, // Used when propogating a new PropertyFlags type.
	PF_WEAK = 1073741824, // Used during editor merging in W.Studio.  This property is weak and will be swapped out ASAP
	/// <summary>
	/// This is the mask 0x7FFF0000, covering bits 16 to 30. It includes every editor flag and
	/// leaves out every general flag.
	/// </summary>
	PF_EDITORMASK = 2147418112  // The editor flags
}
