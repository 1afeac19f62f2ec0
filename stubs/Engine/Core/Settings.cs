// Stand-in for the interaction platform's settings constraint names
// (Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl): the release maturity a build has.
namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
{
    public static class ConstraintAttributes
    {
        public enum ReleaseMaturity
        {
            Release,
            Beta
        }
    }
}
