using System.Collections.Generic;

namespace ElreDor.Classes
{
    /// <summary>
    /// The Mid Year evaluation of one employee and year, with its evaluators and their status.
    /// </summary>
    public class EvaluationCycleSnapshot
    {
        public EvaluationCycleEvaluation MidYearEvaluation { get; set; }
        public List<EvaluationCycleEvaluator> MidYearEvaluators { get; set; } = new List<EvaluationCycleEvaluator>();
    }

    public class EvaluationCycleEvaluation
    {
        public long EvaluationId { get; set; }
    }

    public class EvaluationCycleEvaluator
    {
        public string Status { get; set; }
    }
}
