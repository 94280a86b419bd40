namespace PrinoVex.Web.ExecutionService {

    public enum Commands {
        /// <summary>
        /// Other takes the next value, 1. Inserting a member before it would renumber it.
        /// </summary>
        ExecuteStandardJob = 0,

        /// <summary>
        /// requet to query,stop,status,add ,delete on job
        /// </summary>
        Other,
    }
}
