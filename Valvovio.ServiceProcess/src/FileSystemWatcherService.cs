using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Valvovio.ServiceProcess.Properties;

namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Provides some usable framework to use Windows Services with <see cref="System.IO.FileSystemWatcher"/>s.
    /// 
    /// In order to add <see cref="System.IO.FileSystemWatcher"/>s you can use <see cref="Add(FileSystemWatcher, T)"/>.
    /// 
    /// By default your service listens for changes, but as soon as it is <em>paused</em>, or <em>stopped</em>, it won't
    /// watch for changes anymore.
    /// </summary>
    /// <typeparam name="T">
    /// Generic type usually used as a marker for handling internal logic within <see cref="ItemChanged"/> <em>(called by OnChange)</em>.    
    /// </typeparam>
    [CLSCompliant(false)]
    public abstract class FileSystemWatcherService<T> : EndlessLoopService, IDictionary<FileSystemWatcher, T>
    {
        #region Fields

        /// <summary>
        /// Single switch for all watchers: ChangeWatcherStates copies it onto each registered
        /// watcher and Add copies it onto new ones. OnChange and OnRenamed also check it, so events
        /// still queued after a deactivation are dropped.
        /// </summary>
        private bool _raisingEventsEnabled = false;
        /// <summary>
        /// Keyed by watcher instance; the duplicate check in Add compares path and filter instead.
        /// </summary>
        private Dictionary<FileSystemWatcher, T> _watchers = new Dictionary<FileSystemWatcher, T>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemWatcherService&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="seconds">Specifies the timeout in seconds between each execution of <see cref="EndlessLoopService.Execute"/>; the loop reads it as milliseconds.</param>
        protected FileSystemWatcherService(string serviceName, int seconds)
            : base(serviceName, seconds * 1000)
        {
            // by default we don't want any pausing or continuing.
            this.CanPauseAndContinue = false;
        }

        #endregion

        #region Service Events Handling
        /// <summary>
        /// Watchers are switched on before the base starts the loop thread. Events arriving before
        /// OnStart sets Running are dropped by the status check in OnChange and OnRenamed.
        /// </summary>
        protected override void ServiceStart(string[] args)
        {
            ActivateAll();
            base.ServiceStart(args);
        }

        protected override void ServiceStop()
        {
            // Switched off before Clear, since ChangeWatcherStates only reaches watchers still in
            // the dictionary. After Clear a later start has no watchers until they are added
            // again.
            DeactivateAll();
            Clear();
            // The base call comes last; it signals the loop and waits for an Execute in progress.
            base.ServiceStop();
        }

        protected override void ServicePause()
        {
            // Watchers go quiet before the base joins the loop thread. Pause and continue only
            // arrive if a derived class sets CanPauseAndContinue, since the constructor turns it
            // off.
            DeactivateAll();
            base.ServicePause();
        }

        protected override void ServiceContinue()
        {
            // Unlike a stop, a pause keeps the watchers registered, so reactivating them is enough
            // here.
            ActivateAll();
            base.ServiceContinue();
        }

        [Conditional("DEBUG")]
        private void DebugWait()
        {
            RequestAdditionalTime(15000);
            Thread.Sleep(15000);
        }
        #endregion

        #region File events

        /// <summary>
        /// Invokes the <see cref="ItemChanged"/>-method if <see cref="ServiceStatus"/> is <see cref="Valvovio.ServiceProcess.ServiceStatus.Running"/>
        /// and <see cref="EnableRaisingEvents"/> property is set to <c>true</c>
        /// </summary>
        /// <remarks>
        /// This method is never called from user-code.
        /// </remarks>
        /// <param name="sender"><see cref="FileSystemWatcher"/></param>
        /// <param name="e"><see cref="FileSystemEventArgs"/></param>
        /// <exception cref="ArgumentNullException">Any parameter is null.</exception>
        private void OnChange(object sender, FileSystemEventArgs e)
        {
            // These checks guard direct calls; a FileSystemWatcher raises its events with itself
            // as sender and with filled arguments.
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Watchers raise events on thread-pool threads, so status and flag are read there.
            // Only Running passes; Starting, Pausing, Stopping and the rest drop the event.
            if (this.ServiceStatus != ServiceStatus.Running || !_raisingEventsEnabled)
            {
                return;
            }

            var watcher = (FileSystemWatcher)sender;
            // The sender must still be in the dictionary; a missing key makes the indexer throw
            // KeyNotFoundException.
            var pair = new KeyValuePair<FileSystemWatcher, T>(watcher, this[watcher]);

            // Changed, Created and Deleted all arrive here; e.ChangeType tells them apart.
            ItemChanged(pair, e);
        }

        /// <summary>
        /// Called whenever an item has been changed on any watcher and we're currently running.
        /// </summary>
        /// <remarks>
        /// You should overload this method in order to provide any logic needed.
        /// Counterpart method called every time someone renames something is <see cref="ItemRenamed"/>.
        /// </remarks>
        /// <param name="sender">Specifies the sender.</param>
        /// <param name="e"><see cref="FileSystemEventArgs"/></param>
        protected virtual void ItemChanged(KeyValuePair<FileSystemWatcher, T> sender, FileSystemEventArgs e)
        {
        }
        
        /// <summary>
        /// Invokes the <see cref="ItemRenamed"/>-method if <see cref="ServiceStatus"/> is <see cref="Valvovio.ServiceProcess.ServiceStatus.Running"/>
        /// and <see cref="EnableRaisingEvents"/> property is set to <c>true</c>
        /// </summary>
        /// <remarks>
        /// This method is never called from user-code.
        /// </remarks>
        /// <param name="sender"><see cref="FileSystemWatcher"/></param>
        /// <param name="e"><see cref="System.IO.RenamedEventArgs"/></param>
        /// <exception cref="ArgumentNullException">Any parameter is null.</exception>
        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (this.ServiceStatus != ServiceStatus.Running || !_raisingEventsEnabled)
            {
                return;
            }

            var watcher = (FileSystemWatcher)sender;
            var pair = new KeyValuePair<FileSystemWatcher, T>(watcher, this[watcher]);

            // Renames get their own method because RenamedEventArgs adds the old name and path.
            ItemRenamed(pair, e);
        }

        /// <summary>
        /// Called whenever an item watched has been renamed and the service is currently running.
        /// </summary>
        /// <remarks>
        /// You should overload this method in order to provide any logic needed.
        /// Counterpart method called every time someone changed something is <see cref="ItemChanged"/>.
        /// </remarks>
        /// <param name="sender">Specifies the sender.</param>
        /// <param name="e"><see cref="RenamedEventArgs"/></param>
        protected virtual void ItemRenamed(KeyValuePair<FileSystemWatcher, T> sender, RenamedEventArgs e)
        {
        }
        #endregion

        #region Control over watchers
        /// <summary>
        /// Gets or sets a value, indicating whether all the registered watchers should
        /// be started for listening to events or not.
        /// 
        /// Settings this value to <c>true</c> will reactivate all watchers, while
        /// settings this value to <c>false</c> will deactivate all watchers.
        /// 
        /// Deactivation under this instance is irreversible. Once deactivated you're required
        /// to reactivate your watchers by setting property to <c>true</c>, <see cref="ActivateAll"/> or
        /// just reactivate each one manually.
        /// </summary>
        protected virtual bool EnableRaisingEvents
        {
            [DebuggerStepThrough]
            get{ return _raisingEventsEnabled; }
            set
            {
                // Setting either value pushes the state to every watcher, even when it has not
                // changed.
                if (value == true)
                {
                    ActivateAll();
                }
                else
                {
                    DeactivateAll();
                }
            }
        }

        /// <summary>
        /// Activates all registered watchers so they can raise their events.
        /// This method is only called internally whenever service is starting or resuming.
        /// 
        /// <em>Only call this method if you explicitly know what you're doing.</em>
        /// </summary>
        protected virtual void ActivateAll()
        {
            // The flag is set before ChangeWatcherStates so the value pushed to the watchers is
            // the new one.
            _raisingEventsEnabled = true;
            ChangeWatcherStates();
        }

        /// <summary>
        /// Deactivates all registered watchers so they don't raise their events.
        /// This method is only called internally whenever service is stopping or pausing.
        /// 
        /// <em>Only call this method if you explicitly know what you're doing.</em>
        /// </summary>
        protected virtual void DeactivateAll()
        {
            // Same order as ActivateAll: the flag first, then the push to every watcher.
            _raisingEventsEnabled = false;
            ChangeWatcherStates();
        }

        /// <summary>
        /// Changes the watcher states. Use this method for reactivating the registered watchers after 
        /// you've called <see cref="DeactivateAll"/>.
        /// </summary>
        /// <remarks>
        /// Based upon <see cref="EnableRaisingEvents"/>-property all watchers are (*un*)registeres for raising events
        /// through Windows Serivce.
        /// </remarks>
        private void ChangeWatcherStates()
        {
            // Enumerates the live dictionary; adding or removing a watcher during this loop throws
            // InvalidOperationException.
            foreach (var watcher in Keys)
            {
                watcher.EnableRaisingEvents = _raisingEventsEnabled;
            }
        }

        /// <summary>
        /// Returns a value, indicating whether the specified file watcher with specified 
        /// path and filter is monitored and registered.
        /// </summary>
        /// <param name="watcher">Specifies an initialized <see cref="FileSystemWatcher"/>.</param>
        /// <returns>
        /// <em>true</em> if watcher is registered. 
        /// <em>false</em> otherwise.
        /// </returns>
        private bool IsMonitored(FileSystemWatcher watcher)
        {
            if (watcher == null)
            {
                throw new ArgumentNullException("watcher");
            }

            // Linear scan over all entries. String == compares ordinally and case-sensitively, so
            // paths differing only in case, or by a trailing backslash, count as different.
            foreach (var w in this)
            {
                if (w.Key.Path == watcher.Path && w.Key.Filter == watcher.Filter)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Implementation of IDictionary<FileSystemWatcher,T>

        /// <summary>
        /// Adds an element with the provided key and value to this instance.
        /// </summary>
        /// <remarks>
        /// The returning value of the key's <see cref="FileSystemWatcher.NotifyFilter"/> can't be modified from within this method.
        /// </remarks>
        /// <param name="key">The object to use as the key of the element to add.</param>
        /// <param name="value">The object to use as the value of the element to add.</param>
        /// <exception cref="ArgumentNullException">name is null</exception>
        /// <exception cref="ArgumentException">An element with the same key already exists in this instance.</exception>
        public void Add(FileSystemWatcher key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // Rejects a second watcher on the same path and filter, even if it is another
            // instance. Runs before any handler is attached, so a rejected watcher is left
            // untouched.
            if (IsMonitored(key))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, 
                                                           Resources.DirectoryAlreadyMonitored, 
                                                           key.Path, key.Filter));
            }

            // Takes on the current state, so a watcher added while running raises events at once
            // and one added while stopped stays quiet.
            key.EnableRaisingEvents = _raisingEventsEnabled;
            key.Changed += OnChange;
            key.Created += OnChange;
            key.Deleted += OnChange;
            key.Renamed += OnRenamed;

            // Handlers are attached before the insert; the path and filter check above already
            // rules out the same instance being added twice.
            _watchers.Add(key, value);
        }

        /// <summary>
        /// Determines whether this instance contains an element with the provided name.
        /// </summary>
        /// <param name="key">The name to locate in this instance.</param>
        /// <returns>
        /// true if this instance contains an element with the provided name; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">name is null.</exception>
        public bool ContainsKey(FileSystemWatcher key)
        {
            // Dictionary.ContainsKey throws ArgumentNullException for a null key.
            return _watchers.ContainsKey(key);
        }

        /// <summary>
        /// Gets a collection containing the element names in this instance.
        /// </summary>
        /// <value>A collection of strings containing the element names in this instance.</value>
        public ICollection<FileSystemWatcher> Keys
        {
            get { return _watchers.Keys; }
        }

        /// <summary>
        /// Removes the element with the specified key from this instance.
        /// </summary>
        /// <param name="key">The object which represents the key of the element to remove.</param>
        /// <returns>
        /// true if the element is successfully removed; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        public bool Remove(FileSystemWatcher key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // Drops the entry and detaches the handlers Add attached; the watcher keeps its
            // EnableRaisingEvents value.
            key.Changed -= OnChange;
            key.Created -= OnChange;
            key.Deleted -= OnChange;
            key.Renamed -= OnRenamed;
            return _watchers.Remove(key);
        }

        /// <summary>
        /// Gets the element with the specified key from this instance.
        /// </summary>
        /// <param name="key">The object which represents the key of the element to get.</param>
        /// <param name="value">
        /// When this method returns, contains the string associated with the specified name, if the name is found; otherwise, null.
        /// </param>
        /// <returns>
        /// true if the instance contains an element with the specified name; otherwise, false.
        /// </returns>
        public bool TryGetValue(FileSystemWatcher key, out T value)
        {
            // A null key returns false instead of throwing.
            if (key == null || !ContainsKey(key))
            {
                value = default(T);
                return false;
            }

            value = this[key];
            return true;
        }

        /// <summary>
        /// Gets a collection containing the values in this instance.
        /// </summary>
        /// <value>A collection of objects containing the values in this instance.</value>
        public ICollection<T> Values
        {
            get { return _watchers.Values; }
        }

        /// <summary>
        /// Gets or sets the object in this instance with the specified key.
        /// </summary>
        /// <value></value>
        public T this[FileSystemWatcher key]
        {
            get
            {
                // A missing key throws KeyNotFoundException.
                return _watchers[key];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // Stores the value directly; only Add checks path and filter and attaches the
                // handlers.
                _watchers[key] = value;
            }
        }

        /// <summary>
        /// Adds an item to the instance.
        /// </summary>
        /// <param name="item">The object to add to the instance.</param>
        public void Add(KeyValuePair<FileSystemWatcher, T> item)
        {
            // Routed through Add so the duplicate check and event wiring apply to pairs as well.
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all elements from this instance.
        /// </summary>
        public void Clear()
        {
            // Every watcher is removed as Remove does it, so its handlers are detached too; the
            // watchers keep their EnableRaisingEvents value.
            foreach (var key in new List<FileSystemWatcher>(Keys))
                Remove(key);
            _watchers.Clear();
        }

        /// <summary>
        /// Determines whether the instance contains a specific item.
        /// </summary>
        /// <param name="item">The object to locate in the instance.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in this instance; otherwise false.
        /// </returns>
        public bool Contains(KeyValuePair<FileSystemWatcher, T> item)
        {
            // Only the key is compared; the value in item is ignored.
            if (item.Key == null)
            {
                throw new ArgumentNullException("item");
            }

            return _watchers.ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<FileSystemWatcher, T>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the number of items in the instance.
        /// </summary>
        public int Count
        {
            get { return _watchers.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the instance is read-only.
        /// </summary>
        /// <value></value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the specified item from this instance.
        /// </summary>
        /// <param name="item">The object to remove from the instance.</param>
        /// <returns>
        /// true if <paramref name="item"/> is successfully removed; otherwise, false.
        /// </returns>
        public bool Remove(KeyValuePair<FileSystemWatcher, T> item)
        {
            // The value in item is ignored; any pair with this key removes the entry.
            return Remove(item.Key);
        }
        
        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<KeyValuePair<FileSystemWatcher, T>> GetEnumerator()
        {
            return _watchers.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Watchers are switched off before their handlers are detached.
                DeactivateAll();
                foreach (var key in Keys)
                {
                    key.Changed -= OnChange;
                    key.Created -= OnChange;
                    key.Deleted -= OnChange;
                    key.Renamed -= OnRenamed;
                }
            }
            finally
            {
                // base.Dispose runs in finally so the loop thread's cleanup happens even if
                // deactivation throws.
                base.Dispose(disposing);   
            }
        }
        #endregion
    }
}
