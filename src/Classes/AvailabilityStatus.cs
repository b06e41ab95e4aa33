/*
 * Defines three availability states, each with a fixed integer value and Description display text.
 */
using System.Web;
using System.ComponentModel;

namespace ElreDor.Classes
{
    public enum AvailabilityStatus
    {
        [Description("Available")]
        Available = 0,
        [Description("Unavailable")]
        Unavailable = 1,
        [Description("Available After At")]
        AvailableAfter = 2
    }
}
