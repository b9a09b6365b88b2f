using System;

namespace TCoreAPI
{
	/// <summary>
	/// The normal distribution with the given mean and standard deviation.
	/// </summary>
	internal class NormalDist
	{
		private double mean;

		private double sd;

		public NormalDist(double mean, double sd)
		{
			this.mean = mean;
			this.sd = sd;
		}

		public double PDF(double x)
		{
			double z = (x - this.mean) / this.sd;
			return Math.Exp(-0.5 * z * z) / (Math.Sqrt(2.0 * Math.PI) * this.sd);
		}

		/// <summary>
		/// Abramowitz and Stegun 26.2.17, absolute error below 7.5e-8.
		/// </summary>
		public double CDF(double x)
		{
			double z = (x - this.mean) / this.sd;
			double t = 1.0 / (1.0 + 0.2316419 * Math.Abs(z));
			double poly = t * (0.319381530 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
			double upper = Math.Exp(-0.5 * z * z) / Math.Sqrt(2.0 * Math.PI) * poly;
			return z >= 0 ? 1.0 - upper : upper;
		}
	}
}
