/*
 * Presents a type as having a public parameterless constructor, as a reflection ConstructorInfo
 * whose Invoke creates the instance through Activator.CreateInstance.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace BrideNor
{
    public class DefaultValueTypeConstructorInfo : ConstructorInfo
    {
        readonly Type _declaringType;
        public DefaultValueTypeConstructorInfo(Type declaringType)
        {
            _declaringType = declaringType;
        }
        public override Type DeclaringType
        {
            get { return _declaringType; }
        }

        public override string Name
        {
            // Reports the type's own name rather than the usual constructor name ".ctor".
            get { return _declaringType.Name; }
        }

        public override Type ReflectedType
        {
            get { return _declaringType; }
        }

        public override ParameterInfo[] GetParameters()
        {
            return Array.Empty<ParameterInfo>();
        }

        /// <summary>
        /// Both Invoke overloads ignore the target, binder, arguments and culture. For a struct
        /// this returns the boxed default value with all fields zero; for a class, Activator needs
        /// a public parameterless constructor and otherwise throws.
        /// </summary>
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            return Activator.CreateInstance(_declaringType);
        }

        public override object Invoke(BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            return Activator.CreateInstance(_declaringType);
        }
        public override MethodAttributes Attributes => MethodAttributes.Public;

        /// <summary>
        /// There is no runtime handle behind this object, so code that asks for one gets
        /// NotSupportedException.
        /// </summary>
        public override RuntimeMethodHandle MethodHandle => throw new NotSupportedException();

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return MethodImplAttributes.IL;
        }

        /// <summary>
        /// Reports no custom attributes, whatever type or inheritance is requested.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit)
        {
            return Array.Empty<object>();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return Array.Empty<object>();
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }
    }
}
