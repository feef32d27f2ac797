/*
 * Marks a static method that native code calls back through a delegate of the given type.
 */
using System;

namespace UnityAOT
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : System.Attribute
    {
        private System.Type m_Type;

        public MonoPInvokeCallbackAttribute(System.Type type)
        {
            m_Type = type;
        }
    }
}
