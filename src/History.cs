/*
 * Call record. CallHistory holds a list of CallHistoryItem. Each item keeps the time, caller ID,
 * busy behaviour, optional looked-up address, delegated and forwarded flags, and who referred the
 * call. Every constructor with arguments ends in the seven-argument one. Those without a time use
 * DateTime.Now, those without an address store null, and those without delegation data store
 * false, false and an empty string.
 */
using System;
using System.Collections.Generic;


namespace RalbeTo {
    public class CallHistory
    {
        /// <summary>
        /// Starts as an empty list, never null unless replaced.
        /// </summary>
        public List<CallHistoryItem> Items = new List<CallHistoryItem>();
    }

    public class CallHistoryItem
    {
        /// <summary>
        /// Keeps the field defaults: the creation time, empty strings, a null address and false
        /// flags.
        /// </summary>
        public CallHistoryItem() { } 
        public CallHistoryItem(string callerID, BusyBehaviorType busyBehavior)
            : this(DateTime.Now, callerID, busyBehavior, null, false, false, string.Empty)
        {
        } 
        public CallHistoryItem(string callerID, BusyBehaviorType busyBehavior, bool delegatedCall, bool forwardedCall, string referredBy)
            : this(DateTime.Now, callerID, busyBehavior, null, delegatedCall, forwardedCall, referredBy)
        {
        } 
        public CallHistoryItem(string callerID, BusyBehaviorType busyBehavior, Address callerAddress)
            : this(DateTime.Now, callerID, busyBehavior, callerAddress, false, false, string.Empty)
        {
        }
        public CallHistoryItem(string callerID, BusyBehaviorType busyBehavior, Address callerAddress, bool delegatedCall, bool forwardedCall, string referredBy)
            : this(DateTime.Now, callerID, busyBehavior, callerAddress, delegatedCall, forwardedCall, referredBy)
        {
        }  
        public CallHistoryItem(DateTime callingTime, string callerID, BusyBehaviorType busyBehavior, Address callerAddress) 
            : this(callingTime, callerID, busyBehavior, callerAddress, false, false, string.Empty)  
        {
        } 
        /// <summary>
        /// Target of all the other constructors that take arguments. The values given replace the
        /// field defaults below.
        /// </summary>
        public CallHistoryItem(DateTime callingTime, string callerID, BusyBehaviorType busyBehavior, Address callerAddress, bool delegatedCall, bool forwardedCall, string referredBy)
        {
            try
            {
                this.Timestamp = callingTime;
                this.CallerID = callerID;
                this.BusyBehavior = busyBehavior;
                this.CallerAddress = callerAddress;
                this.DelegatedCall = delegatedCall;
                this.ForwardedCall = forwardedCall;
                this.ReferredBy = referredBy;
            }
            catch (Exception ex) {
                Logger.Log(ex);
            }
        }
        /// <summary>
        /// Field initializers run before any constructor body, so these apply only where a
        /// constructor leaves the field alone.
        /// </summary>
        public DateTime Timestamp = DateTime.Now;
        public string CallerID = string.Empty;
        public Address CallerAddress;
        public BusyBehaviorType BusyBehavior;
        public bool DelegatedCall;
        public bool ForwardedCall;
        public string ReferredBy = string.Empty;
    }
}
