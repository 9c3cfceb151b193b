/*
 * Creates new identifiers as fresh random GUIDs on each call.
 */
namespace Queue.Helper
{
    using System;

    public static class IDHelper
    {
        public static Guid NewID()
        {
            return Guid.NewGuid();
        }
    }
}
