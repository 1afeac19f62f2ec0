/*
 * Feedback categories; their names are sent as text, so renaming one changes what is sent.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayPanel.Feedback
{
    public enum FeedbackGrade
    {
        Like,
        DontLike,
        Idea
    }
}
