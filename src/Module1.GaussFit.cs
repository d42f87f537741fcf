// The Gaussian fit's missing core (src/Module1.4.cs): lmfit's lm_lmdif, which
// RunLevenbergMarquardt calls as fub, handed to MathNet.Numerics' Levenberg–Marquardt minimiser;
// the status it leaves in the global err; and the infinity test of the residual norm.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

internal partial class Module1
{
	/// <summary>The last fit's status (lm_control_type's info).</summary>
	internal static int err;

	internal static bool fuh(double value) => double.IsInfinity(value);

	/// <summary>Minimises the sum of squares of fvec = y − EvaluateGaussian(t, x) over the m
	/// samples of data (+0 t, +4 y: arrays of m doubles) from the n parameters at x, which get the
	/// result. fvec keeps the final residuals, nfev the model's calls and info the exit as lmfit
	/// reports it: 1 the sum of squares within ftol, 2 the step within xtol, 4 the gradient within
	/// gtol, 5 maxfev iterations done, 0 the model gave no number. epsfcn, diag, mode, factor and the
	/// work arrays are lmdif's own and not used here.</summary>
	internal static unsafe void fub(GaussFit* a, int m, int n, double* x, double* fvec, double ftol, double xtol, double gtol, int maxfev, double epsfcn, double* diag, int mode, double factor, int* info, int* nfev, double* fjac, int* ipvt, double* qtf, double* wa1, double* wa2, double* wa3, double* wa4, void* data)
	{
		double* t = (double*)*(int*)data;
		double* y = (double*)*(int*)((byte*)data + 4);
		IntPtr fit = (IntPtr)a;
		int calls = 0;
		Func<Vector<double>, Vector<double>, Vector<double>> model = (p, ts) =>
		{
			calls++;
			double[] parameters = p.ToArray();
			var values = Vector<double>.Build.Dense(ts.Count);
			fixed (double* par = parameters)
			{
				for (int i = 0; i < ts.Count; i++)
				{
					values[i] = EvaluateGaussian((GaussFit*)fit, ts[i], par);
				}
			}
			return values;
		};
		var objective = ObjectiveFunction.NonlinearModel(model, Vector<double>.Build.Dense(m, i => t[i]), Vector<double>.Build.Dense(m, i => y[i]));
		var minimizer = new LevenbergMarquardtMinimizer(gradientTolerance: gtol, stepTolerance: xtol, functionTolerance: ftol, maximumIterations: maxfev);
		NonlinearMinimizationResult result = minimizer.FindMinimum(objective, Vector<double>.Build.Dense(n, i => x[i]));
		for (int i = 0; i < n; i++)
		{
			x[i] = result.MinimizingPoint[i];
		}
		for (int i = 0; i < m; i++)
		{
			fvec[i] = y[i] - EvaluateGaussian(a, t[i], x);
		}
		*nfev = calls;
		switch (result.ReasonForExit)
		{
			case ExitCondition.Converged: *info = 1; break;
			case ExitCondition.RelativePoints: *info = 2; break;
			case ExitCondition.RelativeGradient: *info = 4; break;
			case ExitCondition.ExceedIterations: *info = 5; break;
			default: *info = 0; break;
		}
	}
}
