// The Gaussian fit's missing core (src/Module1.HProfileDoc.cs): lmfit's lm_lmdif, which
// RunLevenbergMarquardt calls, handed to MathNet.Numerics' Levenberg–Marquardt minimiser;
// the status it leaves in the global err.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

internal partial class Module1
{
	/// <summary>The last fit's status (lm_control_type's info).</summary>
	internal static int err;

	/// <summary>Minimises the sum of squares of fvec = y − EvaluateGaussian(t, x) over the m
	/// samples of data (+0 t, +4 y: arrays of m doubles) from the n parameters at x, which get the
	/// result. fvec keeps the final residuals, nfev the model's calls and info the exit as lmfit
	/// reports it: 1 the sum of squares within ftol, 2 the step within xtol, 4 the gradient within
	/// gtol, 5 maxfev iterations done, 0 the model gave no number (at the start x is kept). As lmdif's,
	/// the Jacobian is a forward difference of step sqrt(max(epsfcn, machine epsilon)) times each
	/// parameter, and diag scales the parameters: mode 1 sets it to the column norms of the start's
	/// Jacobian (1 for a zero column), otherwise the caller's is used; the minimiser gets 1/diag as
	/// its scales. factor and the work arrays are lmdif's own and not used here.</summary>
	internal static unsafe void lm_lmdif(GaussFit* gaussFit, int m, int n, double* x, double* fvec, double ftol, double xtol, double gtol, int maxfev, double epsfcn, double* diag, int mode, double factor, int* info, int* nfev, double* fjac, int* ipvt, double* qtf, double* wa1, double* wa2, double* wa3, double* wa4, void* data)
	{
		double* t = (double*)*(int*)data;
		double* y = (double*)*(int*)((byte*)data + 4);
		IntPtr fit = (IntPtr)gaussFit;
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
		double step = Math.Sqrt(Math.Max(epsfcn, 2.220446049250313E-16));
		Func<Vector<double>, Vector<double>, Matrix<double>> jacobian = (p, ts) =>
		{
			Vector<double> values = model(p, ts);
			var columns = Matrix<double>.Build.Dense(ts.Count, p.Count);
			for (int j = 0; j < p.Count; j++)
			{
				double h = step * Math.Abs(p[j]);
				if (h == 0.0)
				{
					h = step;
				}
				Vector<double> moved = p.Clone();
				moved[j] += h;
				columns.SetColumn(j, (model(moved, ts) - values) / h);
			}
			return columns;
		};
		var times = Vector<double>.Build.Dense(m, i => t[i]);
		var start = Vector<double>.Build.Dense(n, i => x[i]);
		if (model(start, times).Exists(v => IsNaN(v) || double.IsInfinity(v)))
		{
			*info = 0;
		}
		else
		{
			if (mode == 1)
			{
				Matrix<double> startJacobian = jacobian(start, times);
				for (int j = 0; j < n; j++)
				{
					diag[j] = startJacobian.Column(j).L2Norm();
					if (diag[j] == 0.0)
					{
						diag[j] = 1.0;
					}
				}
			}
			var objective = ObjectiveFunction.NonlinearModel(model, jacobian, times, Vector<double>.Build.Dense(m, i => y[i]));
			var minimizer = new LevenbergMarquardtMinimizer(gradientTolerance: gtol, stepTolerance: xtol, functionTolerance: ftol, maximumIterations: maxfev);
			NonlinearMinimizationResult result = minimizer.FindMinimum(objective, start, scales: Vector<double>.Build.Dense(n, j => 1.0 / diag[j]));
			for (int i = 0; i < n; i++)
			{
				x[i] = result.MinimizingPoint[i];
			}
			switch (result.ReasonForExit)
			{
				case ExitCondition.Converged: *info = 1; break;
				case ExitCondition.RelativePoints: *info = 2; break;
				case ExitCondition.RelativeGradient: *info = 4; break;
				case ExitCondition.ExceedIterations: *info = 5; break;
				default: *info = 0; break;
			}
		}
		for (int i = 0; i < m; i++)
		{
			fvec[i] = y[i] - EvaluateGaussian(gaussFit, t[i], x);
		}
		*nfev = calls;
	}
}
