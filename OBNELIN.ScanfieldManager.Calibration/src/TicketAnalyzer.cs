/*
 * Template for ticket-based analysis: Analyze clears the previous result, runs the three abstract
 * steps in a fixed order, derives the calibration result from the pass criteria and then logs it.
 */
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public abstract class TicketAnalyzer : Analyzer
    {
        #region abstract functions
        protected abstract void DoAnalysis(AnalysisTicket analysisTicket);
        protected abstract void CalculateScaleErrors(AnalysisTicket analysisTicket);
        protected abstract void CalculateErrorTables(AnalysisTicket analysisTicket);
        #endregion

        #region constructor
        public TicketAnalyzer(WorkspaceSetup workspaceSetup, SettingsBase calibrationSettings)
            : base(workspaceSetup, calibrationSettings)
        {

        }
        #endregion

        #region public functions
        public void Analyze(AnalysisTicket analysisTicket, PassCriteria passCriteria)
        {
            // Results are invalidated first, so if any step throws, IsValid stays false and
            // ErrorTables stays null.
            IsValid = false;
            ErrorTables = null;
            CalibrationResult.State = CalibrationState.Unknown;

            DoAnalysis(analysisTicket);
            CalculateScaleErrors(analysisTicket);
            CalculateErrorTables(analysisTicket);

            // Evaluated only after all three steps have run.
            CalibrationResult = DetermineCalibrationResult(passCriteria);
            IsValid = true;

            LogDetails();
            LogSummary(passCriteria);
        }
        #endregion
    }
}
