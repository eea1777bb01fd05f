/// <summary>
/// Writes itself to a BinaryBuffer and reads an object back from one.
/// </summary>
internal interface IBinarySaveLoad
{
    object Load(BinaryBuffer a_Buffer);
    void Save(BinaryBuffer a_Buffer);
}
