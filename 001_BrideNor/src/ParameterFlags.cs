/*
 * Parameter flag bits, each a distinct power of two from 0x01 to 0x80, combined with OR. None is
 * 0. An in/out optional parameter, for example, is 0x01 | 0x02 | 0x10 = 0x13.
 */
using System;

namespace BrideNor
{
    public static class ParameterFlags
    {
        public const Int32 kParamIn = 0x01;
        public const Int32 kParamOut = 0x02;
        public const Int32 kParamLcid = 0x04;
        public const Int32 kParamRetVal = 0x08;
        public const Int32 kParamOpt = 0x10;
        public const Int32 kParamCopyOut = 0x20;
        public const Int32 kParamHasTypeInfo = 0x40;
        public const Int32 kParamArraySameSized = 0x80;

        public const Int32 None = 0;
    }
}
