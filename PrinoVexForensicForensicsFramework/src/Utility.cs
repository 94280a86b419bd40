namespace PrinoVex.Forensic.ForensicsFramework
{
    /// <summary>
    /// Names of the index fields that the link analysis and rule group helpers search; the index
    /// writes property names in camel case, so "CC" is stored as "cC".
    /// </summary>
    public static class Utility
    {
        public static class Config
        {
            public const string Custodian_Field = "custodianID";
            public const string Evidence_Field = "evidenceID";

            public static class MailConfig
            {
                public static class MailField
                {
                    public const string Participants = "participants";
                    public const string Subject = "subject";
                    public const string To = "to";
                    public const string CC = "cC";
                    public const string BCC = "bCC";
                }
            }

            public static class SMSBasic
            {
                public const string SenderID = "senderID";
                public const string TargetNos = "targetNos";
            }
        }
    }
}
