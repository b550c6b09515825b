using System;
using OBNELIN.Marker.Common;

namespace OBNELIN.Marker.RtcPlugin
{
	/// <summary>
	/// Converts marker pens to RTC lists.
	/// </summary>
	class Marking
	{
		/// <summary>
		/// Generates the action for setting the pen. Caller can then directly inject it
		/// to its action list sequence.
		/// </summary>
		/// <param name="rtcInst">the rtc instance to call</param>
		/// <param name="newPen">Specifies what to change</param>
		/// <param name="prevPen">The previous pen settings</param>
		/// <returns>The action, which nees to be inserted in a list.</returns>
		public static Action ProcessMarkerPen( IRTC rtcInst, double trackingError, double transferDelay,
			double laserOnDelay, double laserOffDelay,
			MarkerPen newPen, MarkerPen prevPen )
		{
			return () =>
			{
				//Below Call the RTC function for listing the command to change the corresponding attribute
				//If the pen is set use the value specified in the pen otherwise use the default pen value.
				if (newPen.DashedLine != null && newPen.DashedLine == true)
					throw new NotImplementedException("Dashed lines not available with RTC");

				if (newPen.JumpSpeed != null)
					rtcInst.listSetJumpSpeed(newPen.JumpSpeed.Value);

				if (newPen.MarkSpeed != null)
					rtcInst.listSetMarkSpeed(newPen.MarkSpeed.Value);

				// Global laser delays add to the pen's delays, so the delays are sent even when
				// the pen sets none.
				if (newPen.LaserOnDelay != null || newPen.LaserOffDelay != null ||
				    laserOnDelay != 0.0 || laserOffDelay != 0.0)
				{
					double newLOnD = (newPen.LaserOnDelay ?? (double) 0.0) + laserOnDelay;
					double newLOffD = (newPen.LaserOffDelay ?? (double) 0.0) + laserOffDelay;
					// Tracking error and transfer delay are added to both the on and the off delay
					// before the conversion to card time.
					double lonDSL = Utilities.ConvertRGToSLTime(newLOnD + trackingError + transferDelay);
					double loffDSL = Utilities.ConvertRGToSLTime(newLOffD + trackingError + transferDelay);
					rtcInst.listSetLaserDelays(lonDSL, loffDSL);
				}

				if (newPen.LaserFrequency != null || newPen.LmWidth != null)
				{
					double newFreq = newPen.LaserFrequency ?? prevPen.LaserFrequency ?? (double) 0.0;
					double newLmWidth = newPen.LmWidth ?? (double) 0.0;
					rtcInst.listSetLaserPulses(Utilities.ConvertRGFeqToSLHalfPeriod(newFreq),
						Utilities.ConvertRGToSLTime(newLmWidth));
				}

				if (newPen.LaserPower != null)
				{
					rtcInst.listWriteDA1(newPen.LaserPower.Value);
				}

				if (newPen.MarkDelay != null || newPen.JumpDelay != null ||
				    newPen.PolyDelay != null)
				{
					double newMDelay = newPen.MarkDelay ?? (double) 0.0;
					double newJDelay = newPen.JumpDelay ?? (double) 0.0;
					// PolyDelay falls back to 0 when unset.
					double newVPDelay = newPen.PolyDelay ?? (double) 0.0;
					rtcInst.listSetScannerDelays(Utilities.ConvertRGToSLTime(newJDelay), Utilities.ConvertRGToSLTime(newMDelay),
						Utilities.ConvertRGToSLTime(newVPDelay));
				}

				if (newPen.SkyWritingLaserOnDelay != null || newPen.SkyWritingLaserOffDelay != null
				    || newPen.SkyWritingExtensionTime != null || newPen.SkyWritingMode != null ||
				    laserOnDelay != 0.0 || laserOffDelay != 0.0)
				{
					double newSWOnDelay = (newPen.SkyWritingLaserOnDelay ?? (double) 0.0) + laserOnDelay;
					double newSWOffDelay = (newPen.SkyWritingLaserOffDelay ?? (double) 0.0) + laserOffDelay;
					double newSWExtendTime = newPen.SkyWritingExtensionTime ?? (double) 0.0;
					double newSWAccTime = Utilities.ConvertRGToSLTime(trackingError + transferDelay + newSWOffDelay);
					// Rotation time is the sky-writing on delay minus the off delay. For example,
					// on 10 and off 4 give 6 before conversion.
					double newSWRotTime = Utilities.ConvertRGToSLTime(newSWOnDelay - newSWOffDelay);
					double newSWRiseTime = Utilities.ConvertRGToSLTime(newSWExtendTime);
					double newSWFallTime = Utilities.ConvertRGToSLTime(newSWExtendTime);
					// SkyWritingMinCoH goes through Math.Cos directly, so it is taken as radians.
					double newSWCoshLimit = Math.Cos(newPen.SkyWritingMinCoH ?? (double) 0.0);
					if (newPen.SkyWritingMode == SkyWritingMode.ConstantAngular)
					{
						rtcInst.listSetSkyWritingLimit(newSWCoshLimit);
						rtcInst.listSetSkyWritingPara(newSWAccTime, newSWRotTime, newSWRiseTime, newSWFallTime);
						rtcInst.listSetSkyWritingMode(SkyWritingModes.MODE_3);
					}
					else if (newPen.SkyWritingMode == SkyWritingMode.SinusEmulation)
					{
						rtcInst.listSetSkyWritingLimit(newSWCoshLimit);
						rtcInst.listSetSkyWritingPara(newSWAccTime, newSWRotTime, newSWRiseTime, newSWFallTime);
						// Sinus emulation sends the same limit, parameters and card mode as
						// constant angular.
						rtcInst.listSetSkyWritingMode(SkyWritingModes.MODE_3);
					}
					else
					{
						// An unset or other mode switches sky writing off, even when only the
						// global delays brought the code into this block.
						rtcInst.listSetSkyWritingPara(0.0, 0.0, 0.0, 0.0);
						rtcInst.listSetSkyWritingMode(SkyWritingModes.OFF);
					}
				}
			};
		}

	}
}
