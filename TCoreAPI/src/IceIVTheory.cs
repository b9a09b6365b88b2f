/*
 * Prices options with the Black-Scholes formulas and finds implied volatility by bisection. The
 * constructor fixes the rate Rf, the time TM and call or put, and precomputes the root of TM and
 * the discount factor exp(-Rf*TM). calTheory prices one volatility SV for strike SP and underlying
 * TP; calAll prices first and then builds delta, gamma, vega, theta and rho from what pricing left
 * behind. Because calIV calls calTheory repeatedly, it replaces theory and zeroes the Greeks, so
 * results of calAll must be read before calIV runs.
 */
using System;
namespace TCoreAPI
{
	/// <summary>
	/// Keeps state between calls: each pricing call overwrites d1, d2 and the cdfD1, pdfD1 and
	/// discountedCdfD2 fields that calAll turns into Greeks.
	/// </summary>
	internal class IceIVTheory
	{
		public static double EPS = 0.0001;
		
		/// <summary>
		/// Maximum number of bisection steps in calIV; if all 50 run without meeting the stop test,
		/// calIV returns 0. From a start width of 100, 50 halvings leave about 9e-14.
		/// </summary>
		public static int LIMIT = 50;
		
		public bool isCall;
		
		public double Rf;
		
		public double TM;
		
		private double rootTM;
		
		private double sqrtTM;
		
		private double discount;
		
		private double d1;
		
		private double d2;
		
		private double cdfD1;
		
		private double pdfD1;
		
		private double discountedCdfD2;
		
		public double theory;
		
		public double ivalue;
		
		public double ovalue;
		
		public double delta;
		
		public double gamma;
		
		public double vega;
		
		public double theta;
		
		public double rho;
		
		private NormalDist normal = new NormalDist(0.0, 1.0);
		
		public IceIVTheory(double Rf, double TM, bool isCall)
		{
			this.setRateValues(Rf, TM, isCall);
		}
		
		private void setRateValues(double Rf, double TM, bool isCall)
		{
			this.isCall = isCall;
			this.Rf = Rf;
			this.TM = TM;
			this.calRateValues();
		}
		
		private void calRateValues()
		{
			// Clears the price and Greek fields and precomputes values that depend only on Rf and
			// TM, e.g. Rf 0.05 and TM 1 give a discount of about 0.9512.
			this.theory = (this.delta = (this.gamma = (this.vega = (this.theta = (this.rho = 0.0)))));
			this.rootTM = Math.Pow(this.TM, 0.5);
			this.sqrtTM = Math.Sqrt(this.TM);
			this.discount = Math.Exp(-this.Rf * this.TM);
		}
		
		private void calD1D2Values(double SV, double SP, double TP)
		{
			this.theory = (this.delta = (this.gamma = (this.vega = (this.theta = (this.rho = 0.0)))));
			// Standard d1 and d2, e.g. TP 100, SP 100, Rf 0.05, SV 0.2, TM 1: ln(1) is 0, (0.05 +
			// 0.02) * 1 is 0.07, divided by 0.2 gives d1 0.35 and then d2 0.15.
			this.d1 = (Math.Log(TP / SP) + (this.Rf + Math.Pow(SV, 2.0) / 2.0) * this.TM) / SV / this.rootTM;
			this.d2 = this.d1 - SV * this.rootTM;
		}
		
		public double calTheory(double SV, double SP, double TP)
		{
			double result;
			if (this.isCall)
			{
				result = this.calCallTheory(SV, SP, TP);
			}
			else
			{
				result = this.calPutTheory(SV, SP, TP);
			}
			return result;
		}
		
		/// <summary>
		/// Call price TP*N(d1) - SP*exp(-Rf*TM)*N(d2); the N(d1), density and discounted N(d2)
		/// terms are kept in fields for calCallAll.
		/// </summary>
		private double calCallTheory(double SV, double SP, double TP)
		{
			this.calD1D2Values(SV, SP, TP);
			this.cdfD1 = this.normal.CDF(this.d1);
			this.pdfD1 = this.normal.PDF(this.d1);
			this.discountedCdfD2 = this.discount * this.normal.CDF(this.d2);
			this.theory = TP * this.cdfD1 - SP * this.discountedCdfD2;
			return this.theory;
		}
		
		/// <summary>
		/// Put price uses N(-d1) and N(-d2); the density is still taken at d1 because the normal
		/// density is symmetric.
		/// </summary>
		private double calPutTheory(double SV, double SP, double TP)
		{
			this.calD1D2Values(SV, SP, TP);
			this.cdfD1 = this.normal.CDF(-this.d1);
			this.pdfD1 = this.normal.PDF(this.d1);
			this.discountedCdfD2 = this.discount * this.normal.CDF(-this.d2);
			this.theory = -TP * this.cdfD1 + SP * this.discountedCdfD2;
			return this.theory;
		}
		
		public void calAll(double SV, double SP, double TP)
		{
			if (this.isCall)
			{
				this.calCallAll(SV, SP, TP);
			}
			else
			{
				this.calPutAll(SV, SP, TP);
			}
		}
		
		private void calCallAll(double SV, double SP, double TP)
		{
			this.calCallTheory(SV, SP, TP);
			this.delta = this.cdfD1;
			this.gamma = this.pdfD1 / (TP * SV * this.sqrtTM);
			this.vega = TP * this.sqrtTM * this.pdfD1;
			// Divided by 365 so theta is a change per calendar day rather than per year of TM.
			this.theta = (-TP * this.pdfD1 * SV / (2.0 * this.sqrtTM) - this.Rf * SP * this.discountedCdfD2) / 365.0;
			this.rho = SP * this.TM * this.discountedCdfD2;
			// ivalue is the exercise value for a call, and ovalue is the opposite difference, so
			// at most one of them is non-zero.
			this.ivalue = Math.Max(0.0, TP - SP);
			this.ovalue = Math.Max(0.0, SP - TP);
		}
		
		private void calPutAll(double SV, double SP, double TP)
		{
			this.calPutTheory(SV, SP, TP);
			// Put delta is -N(-d1), stored positive in cdfD1 by calPutTheory, so the sign is
			// applied here.
			this.delta = -this.cdfD1;
			this.gamma = this.pdfD1 / (TP * SV * this.sqrtTM);
			this.vega = TP * this.sqrtTM * this.pdfD1;
			this.theta = (-TP * this.pdfD1 * SV / (2.0 * this.sqrtTM) + this.Rf * SP * this.discountedCdfD2) / 365.0;
			this.rho = -SP * this.TM * this.discountedCdfD2;
			this.ivalue = Math.Max(0.0, SP - TP);
			this.ovalue = Math.Max(0.0, TP - SP);
		}
		
		/// <summary>
		/// Returns the volatility whose calTheory price equals DEAL, or 0 when DEAL is below the
		/// zero-volatility price, when no volatility up to 100 reaches DEAL, or when bisection uses
		/// up LIMIT steps.
		/// </summary>
		public double calIV(double SP, double TP, double DEAL)
		{
			double low = 0.0;
			double high = 1.0;
			double result = -1.0;
			if (this.calTheory(low, SP, TP) > DEAL)
			{
				return 0.0;
			}
			// high tries 1, 10 and 100; if the price at 100 is still below DEAL, high becomes 1000
			// and 0 is returned, so 100 is the largest volatility searched.
			while (this.calTheory(high, SP, TP) < DEAL)
			{
				high *= 10.0;
				if (high >= 1000.0)
				{
					return 0.0;
				}
			}
			int i;
			for (i = 1; i <= IceIVTheory.LIMIT; i++)
			{
				result = (low + high) / 2.0;
				// The price grows with volatility, so a price above DEAL moves the upper bound
				// down and otherwise the lower bound moves up.
				if (this.calTheory(result, SP, TP) - DEAL > 0.0)
				{
					high = result;
				}
				else
				{
					low = result;
				}
				// Relative width test, e.g. it stops below 0.00002 near 0.2; it cannot pass while
				// low is still 0.
				if (this.calTheory(result, SP, TP) - DEAL == 0.0 || Math.Abs(high - low) < Math.Abs(low) * IceIVTheory.EPS)
				{
					break;
				}
			}
			// i exceeds LIMIT only when the loop ends without reaching break; the midpoint reached
			// so far is discarded and 0 is returned.
			if (i > IceIVTheory.LIMIT)
			{
				result = 0.0;
			}
			return result;
		}
	}
}
