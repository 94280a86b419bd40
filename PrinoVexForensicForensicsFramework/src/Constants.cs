namespace PrinoVex.Forensic.ForensicsFramework
{
    public static class Constants
    {
        /// <summary>
        /// Joins the text fields that entities are pulled from.
        /// </summary>
        public const string SpaceString = " ";
    }
}
