using System.Collections.Generic;

namespace ElreDor.Classes
{
    /// <summary>
    /// The state tax forms picked for one state of an entity.
    /// </summary>
    public class StateForm
    {
        public string State { get; set; }
        public List<FormDetail> FormDetails { get; set; }
    }
}
