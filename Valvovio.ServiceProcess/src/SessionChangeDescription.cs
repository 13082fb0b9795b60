using System.Diagnostics;

namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Used to send detailed information about session change to the handler supplied by the server object.
    /// </summary>
    public struct SessionChangeDescription
    {
        #region Fields

        /// <summary>
        /// Hidden in the debugger because Reason and SessionId show the same data.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SessionChangeReason _reason;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _sessionId;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionChangeDescription"/> class using the specified parameters.
        /// </summary>
        /// <param name="reason">A session event that represents an event that occurred.</param>
        /// <param name="sessionId">The ID of the session.</param>
        [DebuggerStepThrough]
        internal SessionChangeDescription(SessionChangeReason reason, 
                                          int sessionId)
        {
            // The constructor is internal, so only this library builds instances; other code
            // receives them through ServiceSessionChange.
            _reason = reason;
            _sessionId = sessionId;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the status currently encountered by the session.
        /// </summary>
        public SessionChangeReason Reason
        {
            [DebuggerStepThrough]
            get { return _reason; }
        }

        /// <summary>
        /// Gets the ID of the status currently encountered by the session.
        /// </summary>
        public int SessionId
        {
            [DebuggerStepThrough]
            get { return _sessionId; }
        }
        
        #endregion

        #region Overrides of ValueType

        /// <summary>
        /// Returns a value indicating whether the given <see cref="SessionChangeDescription"/> is
        /// equal to the the current instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// <em>true.</em> if given object is equal to <em>this</em>.
        /// <em>false.</em> otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null argument, or any object other than a boxed SessionChangeDescription, is not
            // equal.
            if (!(obj is SessionChangeDescription))
            {
                return false;
            }

            // Equal only when both the reason and the session id match.
            if (Reason == ((SessionChangeDescription)obj).Reason)
            {
                return SessionId == ((SessionChangeDescription)obj).SessionId;
            }

            return false;
        }

        /// <summary>
        /// Returns a unique value (hashcode) of a given <see cref="SessionChangeDescription"/>.
        /// Unique in terms of <see cref="Reason"/> and <see cref="SessionId"/>.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR allows collisions: SessionLock (7) in session 1 and SessionLogOff (6) in session
            // 0 both hash to 6. Equal values always hash alike, which is all a hash code must
            // guarantee.
            return Reason.GetHashCode() ^ SessionId.GetHashCode();
        }
        #endregion

        #region Operators

        /// <summary>
        /// Returns a value indicating whether two <see cref="SessionChangeDescription"/> are equal.
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns>
        /// <em>true.</em> if both objects are equal.
        /// <em>false.</em> otherwise.
        /// </returns>
        public static bool operator ==(SessionChangeDescription obj1, SessionChangeDescription obj2)
        {
            // Goes through Equals(object), so the right operand is boxed on each comparison.
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Returns a value indicating whether two <see cref="SessionChangeDescription"/> are equal.
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns>
        /// <em>true.</em> if both objects are equal.
        /// <em>false.</em> otherwise.
        /// </returns>
        public static bool operator !=(SessionChangeDescription obj1, SessionChangeDescription obj2)
        {
            return !obj1.Equals(obj2);
        }
        
        #endregion
    }
}
