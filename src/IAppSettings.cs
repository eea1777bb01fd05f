/*
 * A named group of string settings that can be loaded, checked for validity, read by key or copied
 * into a dictionary.
 */
using System.Collections.Generic;

public interface IAppSettings
{
    void Load();
    void PopulateDictionary(Dictionary<string, string> m_dict);

    string GroupName
    {
        get;
    }
    bool IsValid
    {
        get;
    }

    string this[string a_key]
    {
        get;
    }
};
