namespace TortaVex.Models
{
    // A card payment against an earlier order number: the card's fields, and the order it pays.
    public class InsertCardDetailsTO : InsertCardDetails
    {
        public string OrderNumber { get; set; }
        public string OrderTakenBy { get; set; }
        public string Email { get; set; }
    }
}
