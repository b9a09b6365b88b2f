namespace TCoreAPI.Define
{
    public class Const
    {
        /// <summary>
        /// The colour of a price against its reference: flat, up, down, at the upper limit, at the
        /// lower limit.
        /// </summary>
        public enum PriceColor
        {
            Black,
            Red,
            Green,
            Red1,
            Green1,
        }

        /// <summary>
        /// FullZero compares with the reference only; UpperLower also marks the limit prices.
        /// </summary>
        public enum PriceColorSet
        {
            FullZero,
            UpperLower,
        }
    }
}
