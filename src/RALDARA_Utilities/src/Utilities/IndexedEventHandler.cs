using System;

namespace RALDARA.Utilities
{
    /// <summary>
    /// A class with a wrapper function for a generic event handler that allows the caller
    /// to pass anything to the event handler.
    /// </summary>
    public class IndexedEventHandler
    {
        /// <summary>
        /// the delegate to be called from the wrapper function.
        /// </summary>
        /// 
        /// <param name="index">the index given by the caller to the constructor</param>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event arguments</param>
        public delegate void IndexedEvent (long index, object sender, EventArgs e);


        /// <summary>
        /// a scalar that is passed back to the caller along with other event parameters
        /// </summary>
        public long index;


        /// <summary>
        /// the function called by the sender
        /// </summary>
        public IndexedEvent func;


        /// <summary>
        /// the wrapper function that is backed by an event handler 
        /// that calls the IndexedEvent.
        /// </summary>
        /// 
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the event arguments</param>
        public void function_wrapper (object sender, EventArgs e)
        {
            // A null func is not checked in the constructor, so it only fails here, as a
            // NullReferenceException thrown to whoever raised the event.
            func.Invoke(index, sender, e);
            }

        
        /// <summary>
        /// construct the wrapper object with an index and an event handler
        /// </summary>
        /// 
        /// <param name="i">an index that will be passed back when the event is received</param>
        /// <param name="ef">an event delegate that will be called when the event is received</param>
        public IndexedEventHandler (long i, IndexedEvent ef)
        {
            // Both fields are public and read on every call, so changing them after subscribing
            // affects later events without resubscribing.
            index = i;
            func = ef;
            }

        }
}
