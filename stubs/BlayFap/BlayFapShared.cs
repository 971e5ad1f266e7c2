// Stand-in for BlayFapShared, the request and response types of the game's own login and cloud-save
// server (BlayFap). Only the members the game reads or sets.
using System;
using System.Collections.Generic;

namespace BlayFapShared
{
    public class BlayFapResponseError
    {
        public enum BlayFapError { LinkedAccountAlreadyClaimed, GooglePlayNotSignedIn, ReceiptRefused }

        public BlayFapError ErrorType;
    }

    [Flags]
    public enum CurrencyType { BellRefunds = 1, TaiyakiRefunds = 2 }

    public class BlayFapResponse
    {
        /// <summary>Null when the request succeeded.</summary>
        public BlayFapResponseError Error;
    }

    public class LoginResponse : BlayFapResponse
    {
        public ulong BlayFapId;
    }

    public class ConsumeUserVirtualCurrencyRequest
    {
        public CurrencyType Currencies;
    }

    public class ConsumeUserVirtualCurrencyResponse : BlayFapResponse
    {
        public Dictionary<CurrencyType, int> ConsumedCurrency = new Dictionary<CurrencyType, int>();
    }

    public class UpdateUserSessionRequest
    {
        public byte SequenceID;
        public string Session;
        public ulong BlayFapId;
        public ulong SessionID;
    }

    public class UpdateUserSessionResponse : BlayFapResponse
    {
        public byte SequenceID;
        public ulong SessionID;
    }

    public class ValidateGooglePlayReceiptRequest
    {
        public string Receipt;
        public string Signature;
    }

    public class ValidateItunesReceiptRequest
    {
        public string Receipt;
    }

    public class ValidateReceiptResponse : BlayFapResponse
    {
    }
}
