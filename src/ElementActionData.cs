/*
 * Command action data pairing an Element with an integer count of applications, both plain
 * settable properties.
 */
using System;

public class ElementActionData : CommandActionData
{
    public Element Element { get; set; }
    public Int32 NumApplications { get; set; }
}
