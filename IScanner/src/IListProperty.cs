/*
 * String property: settable Value, read-only Values list and a Default.
 */
using System.Collections.Generic;

namespace IScanner
{
    public interface IListProperty : IProperty
    {
        string Value { get; set; }
        List<string> Values { get; }
        string Default { get; }
    }
}
