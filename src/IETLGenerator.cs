/*
 * Supplies a list of plain objects through GetETLObjects.
 */
using System.Collections.Generic;

public interface IETLGenerator
{
    List<object> GetETLObjects();
}
