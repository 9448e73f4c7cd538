/*
 * Maps a caught exception to the internal error code sent back to the native caller, testing types
 * in a fixed order and returning kUnknownError when none matches.
 */
using System;

namespace BrideNor
{
    class ExceptionToError
    {
        public static PriviDorInternalError GetErrorFromException(Exception e)
        {
            // The checks use "is", so derived types match too; ArgumentNullException would also
            // pass the ArgumentException test below and gets the same code, as does
            // ArgumentOutOfRangeException.
            if (e is ArgumentNullException)
            {
                return PriviDorInternalError.kArgumentError;
            }
            if (e is ArgumentException)
            {
                return PriviDorInternalError.kArgumentError;
            }
            // FileNotFoundException and FileLoadException are both IOException subclasses but not
            // subclasses of each other, so each gets its own code; other IO errors fall through to
            // unknown.
            if (e is System.IO.FileNotFoundException)
            {
                return PriviDorInternalError.kFileNotFoundError;
            }
            if (e is System.Security.SecurityException)
            {
                return PriviDorInternalError.kSecurityError;
            }
            if (e is System.BadImageFormatException)
            {
                return PriviDorInternalError.kBadImageFormat;
            }
            if (e is System.IO.FileLoadException)
            {
                return PriviDorInternalError.kFileLoadError;
            }
            if (e is System.NotSupportedException)
            {
                return PriviDorInternalError.kNotSupportedError;
            }
            if (e is System.Reflection.AmbiguousMatchException)
            {
                return PriviDorInternalError.kAmbiguousMatchError;
            }
            // MemberAccessException is the base of MethodAccessException, FieldAccessException and
            // the missing-member exceptions. Excluding MethodAccessException here lets it reach
            // its own code below, while e.g. MissingMethodException still maps to
            // kMemberAccessError.
            if (e is System.MemberAccessException and not System.MethodAccessException)
            {
                return PriviDorInternalError.kMemberAccessError;
            }
            if (e is System.Reflection.TargetInvocationException)
            {
                return PriviDorInternalError.kTargetInvocationError;
            }
            if (e is System.Reflection.TargetParameterCountException)
            {
                return PriviDorInternalError.kTargetParameterCountError;
            }
            if (e is System.Reflection.TargetException)
            {
                return PriviDorInternalError.kTargetError;
            }
            if (e is System.MethodAccessException)
            {
                return PriviDorInternalError.kMethodAccessError;
            }
            // Also matches subclasses such as ObjectDisposedException.
            if (e is System.InvalidOperationException)
            {
                return PriviDorInternalError.kInvalidOperationError;
            }
            return PriviDorInternalError.kUnknownError;
        }
    }
}
