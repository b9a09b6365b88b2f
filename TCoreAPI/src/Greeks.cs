/*
 * Computes a price, Greeks and implied volatility for one option at construction by running
 * IceIVTheory with a fixed rate of 0.01, a fixed time value and isCall false, so every figure
 * comes from the put formulas.
 */
namespace TCoreAPI
{
	public class Greeks
	{
		public double Theory;
		
		public double IValue;
		
		public double OValue;
		
		public double Delta;
		
		public double Gamma;
		
		public double Vega;
		
		public double Theta;
		
		public double Rho;
		
		public double IV;
		
		public Greeks(double history_iv, double strike_price, double target_price, double trading_price)
		{
			IceIVTheory iceIVTheory = new IceIVTheory(0.01, 0.043835616438356165, false);
			iceIVTheory.calAll(history_iv, strike_price, target_price);
			this.Theory = iceIVTheory.theory;
			this.Delta = iceIVTheory.delta;
			this.Gamma = iceIVTheory.gamma;
			this.Vega = iceIVTheory.vega;
			this.Theta = iceIVTheory.theta;
			this.Rho = iceIVTheory.rho;
			this.IValue = iceIVTheory.ivalue;
			this.OValue = iceIVTheory.ovalue;
			// Called last because calIV reprices many times, overwriting the calculator's theory
			// field and resetting its Greek fields, which were already copied above.
			this.IV = iceIVTheory.calIV(strike_price, target_price, trading_price);
		}
	}
}
