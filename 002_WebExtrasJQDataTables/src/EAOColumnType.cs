/*
 * Declares a serializable enum of four constants: String, Numeric, Date and Html.
 */
using System;

namespace WebExtras.JQDataTables
{
    [Serializable]
    public enum EAOColumnType
    {
        /// <summary>
        /// Implicit values run 0 to 3 in declaration order, so reordering changes them.
        /// </summary>
        String,
        Numeric,
        Date,
        Html
    }

}
