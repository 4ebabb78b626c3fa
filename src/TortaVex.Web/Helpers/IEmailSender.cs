namespace TortaVex.Web.Helpers
{
    // SubmitOrderController takes one and calls none of its members.
    public interface IEmailSender
    {
    }

    public class EmailSender : IEmailSender
    {
    }
}
