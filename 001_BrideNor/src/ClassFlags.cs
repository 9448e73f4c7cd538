/*
 * Class flag bits, each a distinct power of two, so they can be combined with OR.
 */
namespace BrideNor
{
    public static class ClassFlags
    {
        public const int kClassCreatable = 1;
        public const int kClassIsInterface = 2;
        public const int kClassIsControl = 4;
        public const int kClassCreatableNoParams = 8;
    };
}
