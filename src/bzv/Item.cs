/*
 * Describes a node in a file and folder tree: its parent, its children by index, its size and
 * names, and a layout rectangle that callers store and then read back through ref parameters.
 */
using System;
using System.Drawing;

namespace bzv
{
    public interface Item
    {
        Item Parent { get; }

        bool IsFile { get; }
        bool IsFolder { get; }
        bool InROM { get; }

        string ShortName { get; }
        string FullName { get; }
        string Extension { get; }

        void GetRectangle(ref Int32 left, ref Int32 top, ref Int32 width, ref Int32 height);
        void SetRectangle(Int32 left, Int32 top, Int32 width, Int32 height);

        Int32 ChildrenCount { get; }
        Item GetChild(Int32 c);
        UInt64 Size { get; }

        int CompareTo(Object obj);

        void Reset();
    }
}
