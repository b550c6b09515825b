/*
 * Turns metafile drawing commands into deferred RTC list calls: ProcessCommand picks a handler by
 * the command's runtime type, and each handler returns an Action that issues the RTC calls only
 * when it is invoked. The pen state, UsedPenSet and CurrentPenIndex, is read when an action is
 * built, not when it runs. So the order of ProcessCommand calls decides which pen each geometry
 * action uses. UsedPenSet must be assigned before any marking or pen command is processed. Cubic
 * and quadratic curves are flattened into polylines and marked as line segments.
 */
using System;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;
using static OBNELIN.Marker.VectorGraphicElement.MetafileCommand.SetDataMetafileCommandCode;

namespace OBNELIN.Marker.RtcPlugin
{
	/// <summary>
	/// An abstract base class. Every other implemtation refers to a
	/// specific type of SL.
	/// </summary>
	internal abstract class IMetafileCommandProcessor
	{
		public double TrackingError
		{
			get;
			set;
		}

		public double TransferDelay
		{
			get;
			set;
		}

		public double LaserOnDelay
		{
			get;
			set;
		}

		public double LaserOffDelay
		{
			get;
			set;
		}

		public PenSet UsedPenSet
		{
			get;
			set;
		}

		public int CurrentPenIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Any command type not matched here throws NotImplementedException; nothing is sent to the
		/// RTC until the returned Action is invoked.
		/// </summary>
		public Action ProcessCommand( dmat4 modelMatrix, BaseMetafileCommand baseCmd )
		{
			switch( baseCmd )
			{
				case CubicCurveToMetafileCommand cmd :
					return MarkCubicCurveTo( modelMatrix, cmd );
				case EllipseToMetafileCommand cmd :
					return MarkEllipse( modelMatrix, cmd );
				case LaserOffMetafileCommand cmd :
					return DoLaserOff( modelMatrix, cmd );
				case LaserOnMetafileCommand cmd :
					return DoLaserOn( modelMatrix, cmd );
				case QuadraticCurveToMetafileCommand cmd :
					return MarkQuadraticCurveTo( modelMatrix, cmd );
				case SetBitmapMetafileCommand cmd :
					return MarkBitmap( modelMatrix, cmd );
				case SetDataMetafileCommand cmd :
					return MarkGenericCustom( modelMatrix, cmd );
				case SetPenMetafileCommand cmd :
					return UpdatePen( modelMatrix, cmd.PenNumber );
				case PolyLineMetafileCommand cmd :
					return MarkPolyline( modelMatrix, cmd );
				case ArcToMetafileCommand cmd :
					return MarkArcTo( modelMatrix, cmd );
					
				default :
					throw new NotImplementedException();
			}
		}

		public Action UpdatePen( dmat4 modelMatrix, int penNumber )
		{
			// SetPen runs before CurrentPenIndex changes, so inside SetPen the current index still
			// names the previous pen, which ProcessMarkerPen uses as a fallback for the laser
			// frequency.
			var ret = SetPen( modelMatrix, penNumber );
			CurrentPenIndex = penNumber;
			return ret;
		}

		/// <summary>
		/// Determines if the current state represents a visible pen or not.
		/// </summary>
		/// <returns> True if the pen is visible</returns>
		public bool ShouldBeMarked()
		{
			// The pen's own ShouldMark wins, then the default pen's, and if both are null the pen
			// counts as visible.
			var pen = UsedPenSet[CurrentPenIndex];
			var dp = UsedPenSet.DefaultPen;
			return pen.ShouldMark ?? dp.ShouldMark ?? true;
		}

		protected abstract Action MarkPolyline( dmat4 trafo, PolyLineMetafileCommand cmd );

		protected abstract Action MarkCubicCurveTo( dmat4 trafo, CubicCurveToMetafileCommand cmd );

		protected abstract Action MarkQuadraticCurveTo( dmat4 trafo, QuadraticCurveToMetafileCommand cmd );

		protected abstract Action MarkArcTo( dmat4 trafo, ArcToMetafileCommand cmd );

		protected abstract Action MarkEllipse( dmat4 trafo, EllipseToMetafileCommand cmd );

		protected abstract Action DoLaserOn( dmat4 trafo, LaserOnMetafileCommand cmd );

		protected abstract Action DoLaserOff( dmat4 trafo, LaserOffMetafileCommand cmd );

		protected abstract Action MarkBitmap( dmat4 trafo, SetBitmapMetafileCommand cmd );

		protected abstract Action MarkGenericCustom( dmat4 trafo, SetDataMetafileCommand cmd );

		protected abstract Action SetPen( dmat4 trafo, int penNumber );
	}

	/// <summary>
	/// Converts metafile commands into RTC list actions.
	/// </summary>
	internal sealed class MetafileToRTCProcessor : IMetafileCommandProcessor
	{
		private readonly IRTC _rtcInst;

		public MetafileToRTCProcessor( IRTC inst )
		{
			_rtcInst = inst;
		}
		
		/// <summary>
		/// Jumps the RTC to the command start position
		/// Does NOT switch the laser off, so is considered to be a "safe" function.
		/// </summary>
		private void JumpToStartPoint( dmat4 trafo, BaseMetafileCommand cmd )
		{
			// Item1 of the segment pair is the start point; it is transformed by trafo and
			// converted to SL units before the jump.
			var startPos = Utilities.ConvertTrafoPosToSLUnits( trafo, cmd.SegmentEndPointPair.Item1 );
			_rtcInst.listJumpAbs3d( startPos[0], startPos[1], startPos[2] );
		}

		protected override Action DoLaserOff( dmat4 trafo, LaserOffMetafileCommand cmd )
		{
			throw new NotImplementedException();
		}

		protected override Action DoLaserOn( dmat4 trafo, LaserOnMetafileCommand cmd )
		{
			throw new NotImplementedException();
		}

		protected override Action MarkArcTo( dmat4 trafo, ArcToMetafileCommand cmd )
		{
			// Visibility is decided now, when the action is built, so an invisible pen yields an
			// action that does nothing at all, not even the jump.
			if( !ShouldBeMarked() )
				return () => {};
			return () =>
			{
				JumpToStartPoint( trafo, cmd );
				var trafoCenter = Utilities.ConvertTrafoPosToSLUnits( trafo, cmd.CenterPoint );
				// The arc angle is negated before converting to degrees, so the sweep runs the
				// opposite way on the card.
				_rtcInst.listArcAbs( trafoCenter[0], trafoCenter[1],
					Utilities.ConvertRadiansToDegrees( -cmd.Angle ) );
			};
		}

		protected override Action MarkBitmap( dmat4 trafo, SetBitmapMetafileCommand cmd )
		{
			throw new NotImplementedException();
		}

		protected override Action MarkCubicCurveTo( dmat4 trafo, CubicCurveToMetafileCommand cmd )
		{
			if( !ShouldBeMarked() )
				return () => {};
			// The curve is sampled into a polyline and marked through MarkPolyline, which jumps to
			// the start and then marks each sampled point.
			return MarkPolyline( trafo, cmd.CreatePolyline( 500, 100.0 ) ); // Mark polyline
		}

		protected override Action MarkEllipse( dmat4 trafo, EllipseToMetafileCommand cmd )
		{
			if( !ShouldBeMarked() )
				return () => {};
			return () =>
			{
				JumpToStartPoint( trafo, cmd );
				var trafoCenter = Utilities.ConvertTrafoPosToSLUnits( trafo, cmd.CenterPoint );
				// The distance from start point to center sets one ellipse axis and the other is
				// that distance times AxesRatio, both points transformed by trafo.
				var xSize = Utilities.GetDistInSLUnits( (trafo * new dvec4( cmd.SegmentEndPointPair.Item1, 1.0 )).xyz, (trafo * new dvec4( cmd.CenterPoint, 1.0 )).xyz );
				// For example, with an identity trafo, start point at distance d from the center
				// and AxesRatio 0.5, the first axis is 0.5·d and the second is d, in SL units; the
				// start angle is fixed at 90 degrees and the sweep is negated.
				_rtcInst.listSetEllipse( xSize * cmd.AxesRatio, xSize,
					90.0, Utilities.ConvertRadiansToDegrees( -cmd.SweepAngle ) );
				// The orientation is shifted by −90 degrees to match the 90 degree start angle
				// passed to listSetEllipse.
				_rtcInst.listMarkEllipseAbs( trafoCenter[0], trafoCenter[1],
					Utilities.ConvertRadiansToDegrees( cmd.OrientationAngle ) - 90.0 );
			};
		}

		protected override Action MarkPolyline( dmat4 trafo, PolyLineMetafileCommand cmd )
		{
			if( !ShouldBeMarked() )
				return () => {};
			return () =>
			{
				// Marking runs from the jump target through each point in order, so an empty
				// Points list only moves the scanner.
				JumpToStartPoint( trafo, cmd );
				foreach( var point in cmd.Points )
				{
					var trafoPt = Utilities.ConvertTrafoPosToSLUnits( trafo, point );
					_rtcInst.listMarkAbs3d( trafoPt[0], trafoPt[1], trafoPt[2] );
				}
			};
		}

		protected override Action MarkQuadraticCurveTo( dmat4 trafo, QuadraticCurveToMetafileCommand cmd )
		{
			if( !ShouldBeMarked() )
				return () => {};
			return MarkPolyline( trafo, cmd.CreatePolyline( 500, 100.0 ) );
		}

		protected override Action MarkGenericCustom( dmat4 trafo, SetDataMetafileCommand cmd )
		{
			if( !ShouldBeMarked() )
				return () => {};
			return () =>
			{
				switch (cmd.Code)
				{
					case DA1:
						// One to three values pass this check, but a DA1 value is written only
						// when exactly one value is given.
						if( cmd.Data.Count == 0 || cmd.Data.Count > 3 )
							throw new ArgumentException( "Not enough data provided for ramping." );
						var val = cmd.Data[0];
						if (cmd.Data.Count == 1)
						{
							_rtcInst.listWriteDA1(val);
						}
						break;
					case RGBias:
						if( cmd.Data.Count < 5 )
							throw new ArgumentException("Not enough data provided for bias.");
						// Only the fifth value is used; it is converted with the card's 20-bit
						// calibration factor into a defocus value.
						double t = cmd.Data[4];
						double rtcCalFac = _rtcInst.getCalibrationFactor20Bit();
						_rtcInst.listSetDefocus(Utilities.ConvertRGBiasToSL(t, rtcCalFac));
						break;	
					case Sleep:
						// Sleep is only checked for a single value; no RTC call is made for it.
						if (cmd.Data.Count != 1)
							throw new ArgumentException("Not enough data provided for sleep.");
						break;
					case JumpSpeed:
						if (cmd.Data.Count != 1)
							throw new ArgumentException("Not enough data for setting jump speed.");
						_rtcInst.listSetJumpSpeed(cmd.Data[0]);
						break;
					case MarkSpeed:
						if (cmd.Data.Count != 1)
							throw new ArgumentException("Not enough data for setting mark speed.");
						_rtcInst.listSetMarkSpeed(cmd.Data[0]);
						break;
					case DashedLines:
						throw new NotImplementedException("Dashed lines not available with RTC");
					// Unknown data codes are ignored and add nothing to the list.
					default:
						break;
				}
			};
		}


		protected override Action SetPen( dmat4 trafo, int penNumber )
		{
			// The delay properties and both pens are read at this call, so later changes to them
			// do not affect the returned action.
			return Marking.ProcessMarkerPen( _rtcInst, TrackingError, TransferDelay, LaserOnDelay, LaserOffDelay,
				UsedPenSet[penNumber], UsedPenSet[CurrentPenIndex] );
		}
	}
}
