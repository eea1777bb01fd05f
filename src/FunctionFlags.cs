/// <summary>
/// Function scope bits; FF_COMMON is FF_SERVER plus FF_CLIENT, which is value 6.
/// </summary>
public enum FunctionFlags
{
	FF_NONE = 0,
	FF_PROTECTED = (1 << 0),
	FF_SERVER = (1 << 1),
	FF_CLIENT = (1 << 2),
	FF_COMMON = (FF_SERVER +  FF_CLIENT)
}
