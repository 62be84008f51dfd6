/*
 * Empty marker attribute; it declares no members and holds no data.
 */
using System;

namespace PolyMap
{
    public class IgnoreWhenSaving : Attribute
    {

    }
}
