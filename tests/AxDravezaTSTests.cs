using System;
using System.Windows.Forms;
using AxPrilaLix;
using Xunit;

namespace PribeVex.Tests
{
    /// <summary>
    /// The wrapper relays the control's events with itself as sender and refuses calls before
    /// the control exists. (Mono's AxHost cannot create the ActiveX window itself.)
    /// </summary>
    public class AxDravezaTSTests
    {
        [Fact]
        public void ControlEvents_ReachTheHostsHandlers_WithTheHostAsSender()
        {
            AxDravezaTS host = null;
            Ui.Invoke(() => host = new AxDravezaTS());
            AxDravezaTSEventMulticaster sink = new AxDravezaTSEventMulticaster(host);

            // With no handler attached, an event is dropped.
            sink.OnTsEnd();
            sink.OnTsError();

            object endSender = null, errorSender = null;
            host.OnTsEnd += (s, e) => endSender = s;
            host.OnTsError += (s, e) => errorSender = s;
            sink.OnTsEnd();
            Assert.Same(host, endSender);
            Assert.Null(errorSender);
            sink.OnTsError();
            Assert.Same(host, errorSender);
        }

        [Fact]
        public void Calls_BeforeTheControlExists_Throw()
        {
            AxDravezaTS host = null;
            Ui.Invoke(() => host = new AxDravezaTS());
            Assert.Throws<AxHost.InvalidActiveXStateException>(() => host.DravezaElecSign("1234", "tr"));
            Assert.Throws<AxHost.InvalidActiveXStateException>(() => host.DravezaGetSignBMP("1234", "tr", "sign.bmp"));
            Assert.Throws<AxHost.InvalidActiveXStateException>(() => host.DravezaCancel());
            Assert.Throws<AxHost.InvalidActiveXStateException>(() => host.AboutBox());
        }
    }
}
