/*
 * Holds the data that goes into and out of a calibration's analysis step. An analysis ticket
 * bundles a workspace setup with plates and their captured images. The abstract analyzer keeps the
 * workspace setup and settings it was built with and exposes the error tables, the validity flag
 * and the result that derived analyzers fill in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.GUI.Common.Interactivity;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class AnalysisItem
    {
        public Plate Plate { get; set; }
        public ImageContainer ImageContainer { get; set; }

        public override string ToString()
        {
            return string.Format("PlateID={0}, CalibrationPlate={1}, ImageContainer={2}", Plate.PlateID, Plate.DesignParameters, ImageContainer);
        }
    }

    public class AnalysisTicket
    {
        public WorkspaceSetup WorkspaceSetup { get; set; }
        /// <summary>
        /// Single() throws InvalidOperationException unless the list holds exactly one item, so
        /// this shortcut only works for tickets with one item.
        /// </summary>
        public AnalysisItem AnalysisItem { get { return AnalysisItems.Single(); } }
        public IList<AnalysisItem> AnalysisItems { get; private set; } = new List<AnalysisItem>();

        public override string ToString()
        {
            return string.Format("WorkspaceSetup={0}, {1} analysis item(s)", WorkspaceSetup, AnalysisItems.Count);
        }
    }

    public abstract class Analyzer
    {
        protected readonly WorkspaceSetup _workspaceSetup;
        protected readonly SettingsBase _calibrationSettings;

        public dvec2[] ScaleErrors { get; set; }
        public dvec2[] ScaleCenters { get; set; }
        /// <summary>
        /// CalibrationBase.ApplyResults reads entry i for the scan controller at position i of the
        /// workspace setup, so this array must follow that list's order and cover its length.
        /// </summary>
        public ErrorTable[] ErrorTables { get; set; }
        public bool IsValid { get; protected set; }
        public CalibrationResult CalibrationResult { get; protected set; } = new CalibrationResult();

        public Analyzer(WorkspaceSetup workspaceSetup, SettingsBase calibrationSettings)
        {
            _workspaceSetup = workspaceSetup;
            _calibrationSettings = calibrationSettings;
        }

        protected abstract CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria);

        protected virtual void LogDetails()
        {
        }

        protected virtual void LogSummary(PassCriteria passCriteria)
        {
        }
    }
}
