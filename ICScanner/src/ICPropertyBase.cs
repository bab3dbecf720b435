using System;
using System.Text;
using Scan2Docx;
using IScanner;


namespace ICScanner
{
    public abstract class ICPropertyBase : IProperty, IDisposable
    {
        public string Name { get; private set; }
        public PropertyID ID { get; private set; }
        public bool IsValid { get; protected set; }
        public PropertyType Type { get; private set;}
        public IScanner.IScanner Scanner { get; private set; }

        public ICPropertyBase(IScanner.IScanner scanner, PropertyID id, PropertyType type) 
        {
            // Name is cached from the localized string keyed by the enum member's name, so it goes
            // stale after a language switch until UpdateLocalization runs.
            Name = LocalizationManager.GetString(id.ToString());
            ID = id;
            IsValid = true;
            Type = type;
            Scanner = scanner;
        }

        /// <summary>
        /// Call after the UI language changes to refresh the cached Name.
        /// </summary>
        public void UpdateLocalization() {
            Name = LocalizationManager.GetString(ID.ToString());
        }

        public abstract bool Available { get; }
        public abstract bool ReadOnly { get; }

        #region Events
        public event EventHandler<PropertyUpdateEventArgs> PropertyPreChanged;

        /// <summary>
        /// Args carry ID and Type so one handler can serve several properties.
        /// </summary>
        protected void RaisePropertyUpdate()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyUpdateEventArgs(ID, Type));
        }

        // Notify of changed properties when items are changed in iC.NET. ( Video, Gray Scale toggle )
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;

        protected void RaisePropertyPreUpdate()
        {
            if (PropertyPreChanged != null)
                PropertyPreChanged(this, new PropertyUpdateEventArgs(ID, Type));
        }
 
        // Notify when Live is going to stop
        public event EventHandler OnLiveStop;
        protected void RaiseOnLiveStop() {
            // Live start and stop events pass null as EventArgs, so handlers must not read the
            // args.
            if (OnLiveStop != null)
                OnLiveStop(this, null);
        }

        public event EventHandler OnLiveStart;
        protected void RaiseOnLiveStopped()
        {
            if (OnLiveStopped != null)
                OnLiveStopped(this, null);
        }

        // Notify of when Live has stopped
        public event EventHandler OnLiveStopped;
        protected void RaiseOnLiveStart()
        {
            if (OnLiveStart != null)
                OnLiveStart(this, null);
        }

        #endregion

        /// <summary>
        /// Resets the property to its default value, and resets the property it's dependencies, if any
        /// </summary>
        public abstract void Reset() ;

        /// <summary>
        ///  Updates the property and its dependencies, if any
        /// </summary>
        public abstract void Update();

        #region IDisposable Members

        ~ICPropertyBase()  
        {
            Dispose(false);
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag is only set once, so repeated Dispose calls do nothing more here; overrides
        /// should check it before releasing anything.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        protected bool disposed = false;

        #endregion

        //Dialogs
        public virtual string MetaData { get { return string.Empty; } }
        /// <summary>
        /// Defaults to no dialog, and ShowDialog does nothing unless overridden.
        /// </summary>
        public virtual bool hasDialog { get { return false; } }
        public virtual void ShowDialog() { ; } 
    }
}
