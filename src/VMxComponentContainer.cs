/*
 * Keeps the middleware components in insertion order and answers two kinds of query over them. The
 * first is a snapshot of all components sorted by their load order, for walking them forward or
 * backward. The second is a lookup by name or id that expects at most one match. Failures are not
 * thrown to the caller: they are written to the tracer and returned as null. Callers must
 * therefore null-check every result.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Siemens.SAF.Libraries.Infrastructure.BTrace;
    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    public class VMxComponentContainer : System.Collections.ObjectModel.Collection<IMWComponent>, Interfaces.Internal.IMWComponentContainer
    {
        /// <summary>
        /// OrderBy is a stable sort, so components with equal LoadOrder keep their insertion order.
        /// ToList copies the sorted result, so the enumerator still works if the collection is
        /// changed while it is being walked.
        /// </summary>
        public IEnumerator<IMWComponent> GetAscendingLoadOrderIterator()
        {
            IEnumerator<IMWComponent> iterator = null;
            try
            {
                // The lambda reads Info on each element, so a component whose Info is null makes
                // this throw a NullReferenceException, which the catch below does not handle.
                iterator = this.OrderBy(e => e.Info.LoadOrder).ToList().GetEnumerator();
            }
            catch (ArgumentNullException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.ToString());
                return null;
            }
            return iterator;
        }

        public IEnumerator<IMWComponent> GetDescendingLoadOrderIterator()
        {
            IEnumerator<IMWComponent> iterator = null;
            try
            {
                // Reverse load order, used so components can be torn down opposite to how they
                // came up: the exact reverse of the ascending order, ties included.
                iterator = this.OrderBy(e => e.Info.LoadOrder).Reverse().ToList().GetEnumerator();
            }
            catch (ArgumentNullException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.ToString());
                return null;
            }
            return iterator;
        }

        /// <summary>
        /// SingleOrDefault makes an unmatched name and a name shared by several components look the
        /// same to the caller. In both cases the result is null, but only the duplicate case writes
        /// an InvalidOperationException to the trace.
        /// </summary>
        public IMWComponent GetComponentByName(string componentName)
        {
            // An empty container is reported on its own trace line, so an empty container can be
            // told apart from a name that does not match.
            if (IsEmpty())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No components available!");
                return null;
            }
            IMWComponent component = null;
            try
            {
                // The == comparison on strings is ordinal and case-sensitive, so "Comp" does not
                // match "comp".
                component = this.Where(item => item.Info.Name == componentName).SingleOrDefault();
            }
            catch (ArgumentNullException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.ToString());
                return null;
            }
            catch (InvalidOperationException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}", e.ToString());
                return null;
            }
            return component;
        }

        /// <summary>
        /// Works the same way as GetComponentByName, but matches on the numeric Id. Two components
        /// with the same Id give null, just like an Id that is not present.
        /// </summary>
        public  IMWComponent GetComponentById(UInt32 componentId)
        {
            if (IsEmpty())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No components available!");
                return null;
            }
            IMWComponent component = null;
            try
            {
                component = this.Where(item => item.Info.Id == componentId).SingleOrDefault();
            }
            catch (ArgumentNullException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", e.ToString());
                return null;
            }
            catch (InvalidOperationException e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}", e.ToString());
                return null;
            }
            return component;
        }

        /// <summary>
        /// Returns false for an empty container, for an unmatched name, and also for a name that
        /// two or more components share.
        /// </summary>
        public bool IsKnownComponent(string componentName)
        {
            return GetComponentByName(componentName) != null;
        }

        private bool IsEmpty()
        {
            return this.Count == 0;
        }
    }
}
