using System.Collections.Generic;
using OBNELIN.Marker.GUI.Common.Interactivity;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// The result view model of a calibration: it receives one result item per analysed scan controller.
    /// </summary>
    public interface IErrorResult
    {
        void SetData(ErrorResultItem resultItem);
        void SetData(List<ErrorResultItem> resultItems);
        void SetDialogService(RayguideDialogService dialogService);
    }
}
