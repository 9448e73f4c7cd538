/*
 * Names version numbers for interop feature support as static readonly constants.
 */
namespace BrideNor
{
    public struct InteropVersionConstants
    {
        public static readonly uint kVersionArrayHasCopyOutMask = 2;
        public static readonly uint kVersionClientObjAndByRefEventCallbackParamSupport = 3;
    }
};
