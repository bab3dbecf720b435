/*
 * Turns the imaging control's live video on and off as a switch property. The Switch setter raises
 * a pre-update event and records the requested state. It then starts or stops live video only when
 * a device is valid and the running state differs, raising live start and stop notifications
 * around those calls. Update is empty and Available and ReadOnly are fixed, so mEnabled is the
 * property's only changing state.
 */
using System;

using TIS.Imaging;

using IScanner;

namespace ICScanner
{
    class ICLivePreview : ICPropertyBase, ISwitchProperty
	{
		private ICImagingControl mIC = null;

        private bool mDefault = false;
        /// <summary>
        /// Holds the requested state, not whether video actually runs: with no valid device,
        /// setting true stores true but starts nothing.
        /// </summary>
        private bool mEnabled = false;
        public override void Reset()
        {
            // mDefault is never reassigned in this class, so Reset switches the preview off.
            this.Switch = Default;
        }
       
        public ICLivePreview(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id) :
			base(scanner, id, PropertyType.SwitchProperty)
		{
			mIC = ic;
		}
		
        public override bool Available
        {
            get
            {
                return true;
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return false;
            }
        }

		public override void  Update()
		{
		}

        #region Switch ISwitchProperty Members

        public bool Switch
        {
            get
            {
                return mEnabled;
            }
            set
            {
                this.RaisePropertyPreUpdate();

                bool oldSwitch = mEnabled;

                mEnabled = value;
              
                   try
                    {
                        if (mEnabled)
                        {
                            if (mIC.DeviceValid && !mIC.LiveVideoRunning)
                            {
                                this.RaiseOnLiveStart();
                                mIC.LiveStart();
                                GC.Collect();
                            }
                            
                        }
                        else
                        {
                            if (mIC.DeviceValid && mIC.LiveVideoRunning)
                            {
                                this.RaiseOnLiveStop();
                                mIC.LiveStop();
                                RaiseOnLiveStopped();
                            }
                        }
                }
                   catch (Exception)
                   {
                       // On any failure the flag falls back to false and a new plain Exception is
                       // thrown, so the pre-update event has fired but the update event below does
                       // not.
                       mEnabled = false;
                       throw new Exception();
                   }

                // The update event fires only when the flag really changes; for example, setting
                // true twice raises it once, while the pre-update event fires on every set.
                if (oldSwitch != mEnabled)
                {
                    this.RaisePropertyUpdate();
                }
            }
        }

        public bool Default
        {
            get
            {
                return mDefault;
            }
        }

        #endregion
	}
}
