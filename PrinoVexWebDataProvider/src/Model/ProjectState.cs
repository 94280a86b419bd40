/*
 * Project progress stages as cumulative masks: each stage keeps every bit of the one before and
 * adds one more bit, so a later stage's value contains all earlier ones and a HasFlag test on an
 * earlier stage stays true.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Web.DataProvider.Model
{
    [System.Flags]
    public enum ProjectState
    {
        Init = 1 << 0,
        /// <summary>
        /// ProjectSetup is 1 + 2 = 3, and SourceInfoSaved is 3 + 4 = 7.
        /// </summary>
        ProjectSetup = (1 << 0) + (1 << 1),
        SourceInfoSaved = (1 << 0) + (1 << 1) + (1 << 2),
        DestinationInfoSaved = ( (1 << 0) + (1 << 1) + (1 << 2) ) + (1 << 3),
        WorkLoadOptionsSaved = ((1 << 0) + (1 << 1) + (1 << 2)) + ( (1 << 3) + ( 1 << 4 ) ),
        UserMappingDone = ((1 << 0) + (1 << 1) + (1 << 2)) + ( ( (1 << 3) + ( 1 << 4 ) ) + (1 << 5)),
        UserFetchStart = ((1 << 0) + (1 << 1) + (1 << 2)) + ((( (1 << 3) + ( 1 << 4 ) ) + (1 << 5)) + ( 1 << 6 )),
        /// <summary>
        /// Bits 0 to 7 give 255.
        /// </summary>
        UserFetchCompleted = ((1 << 0) + (1 << 1) + (1 << 2)) + ((((1 << 3) + (1 << 4)) + (1 << 5)) + ((1 << 6 )+( 1 << 7 ))),
        ExecutionInprogress =( (1 << 0) + (1 << 1) + (1 << 2) ) + ( ((( (1 << 3) + ( 1 << 4 ) ) + (1 << 5)) + ( ( 1 << 6 )+( 1 << 7 ))) + ( 1 << 8 ) ), 
        /// <summary>
        /// Bits 0 to 9 give 1023; ExecutionInprogress, bits 0 to 8, is 511.
        /// </summary>
        ExecutionCompleted = ((1 << 0) + (1 << 1) + (1 << 2)) + ( ((( (1 << 3) + ( 1 << 4 ) ) + (1 << 5)) + ( ( 1 << 6 )+( 1 << 7 ))) + ( ( 1 << 8 )+( 1 << 9 ) ) ) 
    }
}
