using System;
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator
{
    /// <summary>
    /// Pre-order walk driven by a stack of child enumerators. After a successful MoveNext, the top
    /// of the stack is the children enumerator of Current, and the entry below it is the enumerator
    /// that produced Current.
    /// </summary>
    public class DepthFirstOrder : IEnumerator<ITlvComponent>
    {
        #region Class (Member) Variable

        /// <summary>
        /// The stack which stores the iterator which itereate on children of each node.
        /// </summary>
        private Stack<IEnumerator<ITlvComponent>> m_childrenIteratorStack;

        /// <summary>
        /// Store current component in traversal.
        /// </summary>
        private ITlvComponent m_currentComponent;

        /// <summary>
        /// The initial TLV component which is passed by user to enumerate all its children.
        /// </summary>
        private readonly ITlvComponent m_initialComponent;

        /// <summary>
        /// The children iterator of the initial TLV component passed by user.
        /// </summary>
        private readonly IEnumerator<ITlvComponent> m_initialStackItem;

        #endregion Class (Member) Variable

        #region Properties

        public ITlvComponent Current
        {
            get
            {
                // Null means either before the first MoveNext or after the traversal has ended.
                if (m_currentComponent == null)
                {
                    throw new InvalidOperationException();
                }
                else
                {
                    return m_currentComponent;
                }
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                if (m_currentComponent == null)
                {
                    throw new InvalidOperationException();
                }
                else
                {
                    return m_currentComponent;
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>
        /// This is the main constructor for this class. This constructor takes a reference to the TLV
        /// component which user wants to traverse.
        /// In the constructor it creates a dummy sequence into which the given component is inserted.
        /// Iterator is taken from this dummy sequence and is inserted into the stack.
        /// 
        /// The current component is set to null initially.
        /// </remarks>
        /// <param name="i_iTlvComponent">
        /// Reference to the TLV component which is to be traversed.
        /// </param>
        public DepthFirstOrder(ITlvComponent i_iTlvComponent)
        {
            // The root is wrapped in a dummy sequence so that it is itself yielded first, like any
            // other child, and a single stored enumerator can rewind the whole walk.
            m_initialComponent = new Sequence();
            m_initialComponent.Add(i_iTlvComponent);
            m_initialStackItem = m_initialComponent.GetChildrenList().GetEnumerator();
            m_childrenIteratorStack = new Stack<IEnumerator<ITlvComponent>>();
            m_childrenIteratorStack.Push(m_initialStackItem);
            m_currentComponent = null;
        }

        /// <summary>
        /// Disposes the enumerator.
        /// </summary>
        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, call GC.SupressFinalize to take this object off the finalization queue 
            // and prevent finalization code for this object from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
        }

        /// <summary>
        /// Move next method for the iterator. This method is implemented using Pre-order DFT style.
        /// </summary>
        /// <returns>
        /// true, if there are more components to be iterated. false otherwise.
        /// </returns>
        public bool MoveNext()
        {
            if (m_childrenIteratorStack.Count != 0)
            {
                IEnumerator<ITlvComponent> stackTopEnum = m_childrenIteratorStack.Pop();
                if (stackTopEnum.MoveNext())
                {
                    m_currentComponent = stackTopEnum.Current;
                    // Order matters: the parent's enumerator goes back first and the children
                    // enumerator goes on top, so the next call descends before it moves to
                    // siblings.
                    m_childrenIteratorStack.Push(stackTopEnum);
                    m_childrenIteratorStack.Push(m_currentComponent.GetChildrenList().GetEnumerator());
                    return true;
                }
                else
                {
                    // An exhausted enumerator is dropped and the walk resumes in the parent's
                    // enumerator. Each level of the recursion climbs one level of the tree.
                    return this.MoveNext();
                }
            }
            else
            {
                // Current throws from now on until Reset and a new MoveNext.
                m_currentComponent = null;
                return false;
            }
        }

        /// <summary>
        /// Reset the iterator to the beginning to do another traversal.
        /// </summary>
        public void Reset()
        {
            m_childrenIteratorStack.Clear();
            m_initialStackItem.Reset();
            m_childrenIteratorStack.Push(m_initialStackItem);
            m_currentComponent = null;
        }

        /// <summary>
        /// Skip the children in the traversal by this iterator.
        /// </summary>
        /// <remarks>
        /// This method allows the user to skip the children nodes of the current node in traversal
        /// if user is not interested in the children nodes.
        /// </remarks>
        public bool SkipChildren()
        {
            // Popping the children enumerator of Current means the next step goes to its sibling
            // or to an ancestor's sibling. This relies on a preceding MoveNext having returned
            // true.
            if (m_childrenIteratorStack.Count != 0)
            {
                // Discard the most recent ITlvComponent whose children should be skipped in iteration
                m_childrenIteratorStack.Pop();
                // Get the next item from the traversal.
                return MoveNext();
            }
            else
            {
                m_currentComponent = null;
                return false;
            }
        }

        /// <summary>
        /// Rerturn the depth of the current component in traversal.
        /// </summary>
        /// <returns>
        /// The depth of the current component in traversal.
        /// </returns>
        /// <remark>
        /// Depth = number elements present in the stack - 2. 
        /// Initially only two elements are there in the stack.
        /// stack (1) : contains only the dummy sequence.
        /// stack (2) : contain sequence returned by the given component.
        /// </remark>
        public int GetDepth()
        {
            // Example: when the root is Current, the stack holds the dummy enumerator and the
            // root's children enumerator, so the count is 2 and the depth is 0. A child of the
            // root gives 3, so the depth is 1. Before the first MoveNext the count is 1, so this
            // returns -1.
            return (m_childrenIteratorStack.Count - 2);
        }
        #endregion Public Methods
    }
}
