/*
 * Meets the serial controller contract without doing any serial work. Connect, both WritePort
 * overloads, the chained external request handler and both UI hooks throw NotSupportedException as
 * soon as they are called, and Disconnect returns without effect. Callers that reach this
 * controller get an exception from every operation except Disconnect.
 */
using GlmSharp;
using OBNELIN.Marker.Device.SerialController;
using OBNELIN.Marker.VectorGraphicElement.ListElementHandler;
using slf4net;
using System;
using System.Collections.Generic;
using System.Threading;


namespace OBNELIN.Marker.RtcPlugin
{
    public class SLRTCSerialController : BaseSerialController
    {
        public override void Connect()
        {
            // Throws at once, so no connection state is ever set up.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empty, so calling it never fails, even though Connect always throws first.
        /// </summary>
        public override void Disconnect()
        {
        }

        public override System.Threading.Tasks.Task HandleExternalDeviceRequestAsync(System.Collections.Generic.IList<System.Tuple<OBNELIN.Marker.Device.ChainableFeatureType, System.Dynamic.ExpandoObject>> chainRequests, System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override System.Guid WritePort(string portName, System.Collections.Generic.IList<OBNELIN.Marker.Device.SerialController.SerialPortTextData> values, int delay, OBNELIN.Marker.Device.IOPortCondition condition, System.Nullable<System.Guid> parentListGuid)
        {
            throw new NotSupportedException();
        }

        public override System.Guid WritePort(string portName, System.Collections.Generic.IList<OBNELIN.Marker.Device.SerialController.SerialPortBinaryData> values, int delay, OBNELIN.Marker.Device.IOPortCondition condition, System.Nullable<System.Guid> parentListGuid)
        {
            throw new NotSupportedException();
        }

        protected override System.Windows.Controls.Control DoShowUI(string id)
        {
            throw new NotSupportedException();
        }

        protected override void DoShowUICallback(OBNELIN.Marker.Plugin.GUI.PluginSettingsView settingsView)
        {
            throw new NotSupportedException();
        }
    }
}
