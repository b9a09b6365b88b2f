namespace Order
{
    /// <summary>One exercise-status entry of an account (Common.exerciseDatas, newest first).</summary>
    public class ExerciseData
    {
        public string BrokerID { get; set; }
        public string Account { get; set; }
    }
}
