// Stand-in for the card payment gateway's client library (ThePaymentGateway.Common): only the members TortaVex calls.
namespace ThePaymentGateway.Common
{
    public class NullableInt
    {
        public NullableInt(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class NullableBool
    {
        public NullableBool(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }
}
