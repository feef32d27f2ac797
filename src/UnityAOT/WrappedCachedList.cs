/*
 * A read-only list over a native collection handle. The subclass reads the length from native code
 * and wraps element i; each element is wrapped on first access and then cached. Dispose releases
 * the collection handle through the subclass.
 */
using System;

namespace UnityAOT
{
    public abstract class WrappedCachedList<T> : IDisposable where T : class
    {
        protected System.IntPtr m_Self;
        private T[] m_Elements;

        public uint Length { get; protected set; }

        protected WrappedCachedList(System.IntPtr self)
        {
            m_Self = self;
            SetupLength();
            m_Elements = new T[Length];
        }

        public T this[int i]
        {
            get
            {
                if (m_Elements[i] == null)
                {
                    m_Elements[i] = CreateIthElement(i);
                }
                return m_Elements[i];
            }
        }

        public void Dispose()
        {
            DisposeChild();
            System.GC.SuppressFinalize(this);
        }

        abstract protected void SetupLength();
        abstract protected void DisposeChild();
        abstract protected T CreateIthElement(int i);
    }
}
