/*
 * Wraps an ActiveX control for Windows Forms hosting. AxHost creates the COM object from the class
 * id, AttachInterfaces casts it to the _DDravezaTS interface, and CreateSink connects an event
 * multicaster to the control's connection point. The three Draveza methods and AboutBox forward
 * their calls to that interface and throw InvalidActiveXStateException until it is attached.
 * Events from the control reach the multicaster, which calls the host's internal Raise methods,
 * and these fire the public OnTsEnd and OnTsError events. DetachSink disconnects the cookie saved
 * by CreateSink.
 */
#pragma warning disable 1591

namespace AxPrilaLix
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    
    
    /// <summary>
    /// Implements the control's event interface and relays each event to the owning AxDravezaTS,
    /// passing the host rather than the COM object as sender.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class AxDravezaTSEventMulticaster : PrilaLix._DDravezaTSEvents
    {
        
        /// <summary>
        /// Host that receives every relayed event through its internal Raise methods; set only by
        /// the constructor.
        /// </summary>
        private AxPrilaLix.AxDravezaTS parent;
        
        public AxDravezaTSEventMulticaster(AxPrilaLix.AxDravezaTS parent)
        {
            this.parent = parent;
        }
        
        public virtual void OnTsEnd()
        {
            // The control's event methods take no parameters, so handlers receive empty EventArgs.
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnTsEnd(this.parent, e);
        }
        
        public virtual void OnTsError()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnOnTsError(this.parent, e);
        }
    }
    [AxHost.ClsidAttribute("{319fad1a-7dab-4302-97a3-ea3f77a77ef4}")]
    [DesignTimeVisibleAttribute(true)]
    [DefaultEvent("OnTsEnd")]
    public class AxDravezaTS : AxHost
    {
        
        /// <summary>
        /// Typed COM interface set by AttachInterfaces; while it is null, every wrapper method
        /// throws instead of calling the control.
        /// </summary>
        private PrilaLix._DDravezaTS ocx;
        
        private AxDravezaTSEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Connection point cookie created in CreateSink and used by DetachSink to stop event
        /// delivery.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;
        
        public AxDravezaTS() : 
                base("319fad1a-7dab-4302-97a3-ea3f77a77ef4")
        {
            // Lets AxHost call AboutBox when its about-box command is used.
            this.SetAboutBoxDelegate(new AboutBoxDelegate(this.AboutBox));
        }
        
        public event System.EventHandler OnTsEnd;
        
        public event System.EventHandler OnTsError;
        
        public virtual short DravezaGetSignBMP(string strCardNo, string strTrInfo, string strFileName)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DravezaGetSignBMP", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The control's short status code is returned unchanged; no value is interpreted here.
            short retVal = this.ocx.DravezaGetSignBMP(strCardNo, strTrInfo, strFileName);
            return retVal;
        }
        
        public virtual short DravezaCancel()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DravezaCancel", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.DravezaCancel();
            return retVal;
        }
        
        public virtual short DravezaElecSign(string strCardNo, string strTrInfo)
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("DravezaElecSign", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short retVal = this.ocx.DravezaElecSign(strCardNo, strTrInfo);
            return retVal;
        }
        
        public virtual void AboutBox()
        {
            if ((this.ocx == null))
            {
                throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AboutBox();
        }
        
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxPrilaLix.AxDravezaTSEventMulticaster(this);
                // Subscribes the multicaster to the control's _DDravezaTSEvents connection point;
                // if this throws, the exception is ignored and no events are raised.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(PrilaLix._DDravezaTSEvents));
            }
            catch (Exception)
            {
            }
        }
        
        protected override void DetachSink()
        {
            try
            {
                // Stops the control from calling the multicaster; any exception from Disconnect is
                // ignored.
                this.cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }
        
        protected override void AttachInterfaces()
        {
            try
            {
                // If the cast throws, ocx stays null and later method calls throw
                // InvalidActiveXStateException.
                this.ocx = ((PrilaLix._DDravezaTS)(this.GetOcx()));
            }
            catch (Exception)
            {
            }
        }
        
        internal void RaiseOnOnTsEnd(object sender, System.EventArgs e)
        {
            // With no subscribers the event is dropped silently.
            if ((this.OnTsEnd != null))
            {
                this.OnTsEnd(sender, e);
            }
        }
        
        internal void RaiseOnOnTsError(object sender, System.EventArgs e)
        {
            if ((this.OnTsError != null))
            {
                this.OnTsError(sender, e);
            }
        }
    }
}
#pragma warning restore 1591
