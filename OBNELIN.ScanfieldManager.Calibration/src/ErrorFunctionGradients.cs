using System;
using GlmSharp;
using MathNet.Numerics.LinearAlgebra;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// A scalar error model of a position with its coefficients, and its gradient with respect to the coefficients.
    /// </summary>
    public class EFG1D
    {
        public int NumberOfCoefficients { get; set; }
        public Func<Vector<double>, dvec2, double> Function { get; set; }
        public Func<Vector<double>, dvec2, Vector<double>> Gradient { get; set; }
    }

    /// <summary>
    /// A 2D error model of a position; the gradient holds one column per component.
    /// </summary>
    public class EFG2D
    {
        public int NumberOfCoefficients { get; set; }
        public Func<Vector<double>, dvec2, dvec2> Function { get; set; }
        public Func<Vector<double>, dvec2, Matrix<double>> Gradient { get; set; }
    }
}
