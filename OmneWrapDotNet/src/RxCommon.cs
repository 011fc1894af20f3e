/*
 * Reflection helpers that Wrapper uses to find the running application's assembly and to build
 * page objects from type names. CreateInstance calls the matching constructor and passes the
 * result through ObjToType, which invokes the generic Cast for the requested type.
 */
using System;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Contains methods to handle rxBuilder-specific functionality.
    /// </summary>
    internal static class RxCommon
    {
        #region Variables
        #endregion

        #region Constructors
        #endregion

        #region Methods
        /// <summary>
        /// Searches only the assemblies already loaded into the current AppDomain and takes the
        /// first one whose simple name matches exactly, case included.
        /// </summary>
        internal static System.Reflection.Assembly ResolveAppAsm(string sAppName)
        {
            try {
                System.Reflection.Assembly[] arrAsm = AppDomain.CurrentDomain.GetAssemblies();
                System.Reflection.Assembly oReqAsm = null;
                foreach (System.Reflection.Assembly oAsm in arrAsm) {
                    if (oAsm.GetName().Name == sAppName) {
                        oReqAsm = oAsm;
                        break;
                    }
                }
                if (oReqAsm == null) {
                    throw new Exception("Could not resolve assembly " + sAppName);
                }
                return oReqAsm;
            } catch (Exception ex) { throw new Exception("[ResolveAppAsm]: " + ex.Message); }
        }

        /// <summary>
        /// Public because ObjToType finds it with GetMethod(string), which returns public methods
        /// only.
        /// </summary>
        public static T Cast<T>(object o)
        {
            return (T)o;
        }

        internal static object ObjToType(object oSource, Type oSpecificType)
        {
            // Casting an object to its own type returns the same object, so this only checks the
            // type; a failing cast arrives wrapped in TargetInvocationException.
            System.Reflection.MethodInfo mi = typeof(RxCommon).GetMethod("Cast").MakeGenericMethod(new Type[] { oSpecificType });
            return mi.Invoke(null, new object[] { oSource });
        }

        /// <summary>
        /// Creates an instance of the type using the constructor that matches
        /// the specified argument types.
        /// </summary>
        /// <param name="oType"></param>
        /// <param name="argTypes"></param>
        /// <param name="oaParams"></param>
        internal static object CreateInstance(Type oType, Type[] argTypes, object[] oaParams)
        {
            if (oType != null) {
                // Null when no public constructor matches argTypes, and the Invoke call on null
                // then throws.
                System.Reflection.ConstructorInfo oCI = oType.GetConstructor(argTypes);
                return ObjToType(oCI.Invoke(oaParams), oType);
            }
            return null;
        }
        #endregion
    }
} // end namespace
