global using ParamFlags = BrideNor.ParameterFlags;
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
        public const Int32 IsIn = kParamIn, INPUT = kParamIn;
        public const Int32 IsOut = kParamOut, OUTPUT = kParamOut;
        public const Int32 RETURN_PARAM = kParamRetVal;
        public const Int32 IsOptional = kParamOpt, OPTIONAL = kParamOpt;
        public const Int32 HasInitData = kParamCopyOut;
        public const Int32 HAS_TYPE_INFO = kParamHasTypeInfo;
        public const Int32 ARRAY_SAME_SIZED = kParamArraySameSized;
    }
}
