// Stand-in for the card payment gateway's client library (ThePaymentGateway.PaymentSystem): only the members TortaVex calls.
// It calls no network. Every transaction is declined (status 5) unless a test's own call to SetNextAnswer or SetNextUnreachable sets the next answer.
using System.Collections.Generic;
using ThePaymentGateway.Common;

namespace ThePaymentGateway.PaymentSystem
{
    public enum TRANSACTION_TYPE
    {
        SALE
    }

    public class RequestGatewayEntryPoint
    {
        public RequestGatewayEntryPoint(string entryPointUrl, int metric, int retryAttempts)
        {
        }
    }

    public class RequestGatewayEntryPointList : List<RequestGatewayEntryPoint>
    {
    }

    public class MerchantDetails
    {
        public MerchantDetails(string merchantId, string password)
        {
        }
    }

    public class ThreeDSecureInputData
    {
        public ThreeDSecureInputData(string crossReference, string paRES)
        {
        }
    }

    public class ThreeDSecureBrowserDetails
    {
        public ThreeDSecureBrowserDetails(NullableInt deviceCategory, string acceptHeaders, string userAgent)
        {
        }
    }

    public class TransactionControl
    {
        public TransactionControl(NullableBool echoCardType, NullableBool echoAvsCheckResult, NullableBool echoCv2CheckResult, NullableBool echoAmountReceived,
            NullableInt duplicateDelay, string avsOverridePolicy, string cv2OverridePolicy, string threeDSecureOverridePolicy,
            string authCode, string threeDSecurePassthroughData, string customVariables)
        {
        }
    }

    public class TransactionDetails
    {
        public TransactionDetails(TRANSACTION_TYPE transactionType, NullableInt amount, NullableInt currencyCode, string orderID,
            string orderDescription, TransactionControl transactionControl, ThreeDSecureBrowserDetails threeDSecureBrowserDetails)
        {
            Amount = amount;
        }

        public NullableInt Amount { get; }
    }

    public class CreditCardDate
    {
        public CreditCardDate(NullableInt month, NullableInt year)
        {
        }
    }

    public class CardDetails
    {
        public CardDetails(string cardName, string cardNumber, CreditCardDate expiryDate, CreditCardDate startDate, string issueNumber, string cv2)
        {
        }
    }

    public class AddressDetails
    {
        public AddressDetails(string address1, string address2, string address3, string address4, string city, string state, string postCode, NullableInt countryCode)
        {
        }
    }

    public class CustomerDetails
    {
        public CustomerDetails(AddressDetails billingAddress, string phoneNumber, string faxNumber, string customerIPAddress)
        {
        }
    }

    public class PreviousTransactionResult
    {
        public NullableInt StatusCode { get; set; }
        public string Message { get; set; }
    }

    public class GatewayOutput
    {
        public const int SUCCESS = 0;
        public const int THREE_D_SECURE_AUTHENTICATION_REQUIRED = 3;
        public const int REFERRED = 4;
        public const int DUPLICATE_TRANSACTION = 20;
        public const int TRANSACTION_VALIDATION_FAILURE = 30;

        public int StatusCode { get; set; }
        public string Message { get; set; }
        public PreviousTransactionResult PreviousTransactionResult { get; set; }
        public List<string> ErrorMessages { get; set; } = new List<string>();
    }

    public class ThreeDSecureOutputData
    {
        public string PaREQ { get; set; }
        public string ACSURL { get; set; }
    }

    public class TransactionOutputMessage
    {
        public string CrossReference { get; set; }
        public ThreeDSecureOutputData ThreeDSecureOutputData { get; set; }
    }

    public abstract class GatewayTransaction
    {
        private static GatewayOutput s_nextOutput;
        private static TransactionOutputMessage s_nextMessage;
        private static bool s_unreachable;

        // For tests only: the answer of the next transaction, whichever kind it is.
        public static void SetNextAnswer(GatewayOutput output, TransactionOutputMessage message = null)
        {
            s_nextOutput = output;
            s_nextMessage = message;
        }

        // For tests only: the next transaction can't reach the gateway.
        public static void SetNextUnreachable()
        {
            s_unreachable = true;
        }

        public bool ProcessTransaction(out GatewayOutput gatewayOutput, out TransactionOutputMessage transactionOutputMessage)
        {
            if (s_unreachable)
            {
                s_unreachable = false;
                gatewayOutput = null;
                transactionOutputMessage = null;
                return false;
            }
            gatewayOutput = s_nextOutput ?? new GatewayOutput { StatusCode = 5, Message = "Card declined" };
            transactionOutputMessage = s_nextMessage ?? new TransactionOutputMessage();
            s_nextOutput = null;
            s_nextMessage = null;
            return true;
        }
    }

    public class CardDetailsTransaction : GatewayTransaction
    {
        /// <summary>
        /// The gateway's real client sends these details to the entry points when
        /// ProcessTransaction runs. This stub keeps only the amount, so the card, address and
        /// merchant details never affect the answer.
        /// </summary>
        public CardDetailsTransaction(RequestGatewayEntryPointList entryPoints, MerchantDetails merchantDetails, TransactionDetails transactionDetails,
            CardDetails cardDetails, CustomerDetails customerDetails, string passOutData)
        {
            LastAmount = transactionDetails.Amount.Value;
        }

        // For tests only: the amount, in pence, of the newest card transaction.
        public static int LastAmount { get; private set; }
    }

    public class ThreeDSecureAuthentication : GatewayTransaction
    {
        /// <summary>
        /// The PaRES and cross reference are ignored here, unlike the real client, which sends them
        /// for checking. The answer is only what SetNextAnswer queued.
        /// </summary>
        public ThreeDSecureAuthentication(RequestGatewayEntryPointList entryPoints, MerchantDetails merchantDetails, ThreeDSecureInputData threeDSecureInputData, string passOutData)
        {
        }
    }
}
