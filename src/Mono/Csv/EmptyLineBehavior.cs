namespace Mono.Csv
{
    /// <summary>
    /// Controls how a CSV reader treats a line that holds only a line-end; EndOfFile stops reading
    /// at the first such line.
    /// </summary>
    public enum EmptyLineBehavior
    {
        /// <summary>
        /// Lines composed only of a line-end are reported as a result with zero columns.
        /// </summary>
        NoColumns,
        /// <summary>
        /// Lines composed only of a line-end are reported as a result with one empty
        /// column.
        /// </summary>
        EmptyColumn,
        /// <summary>
        /// Empty lines are ignored, and not reported.
        /// </summary>
        Ignore,
        /// <summary>
        /// Lines composed only of a line-end will cause the CsvReader to indicate the
        /// end of the stream.
        /// </summary>
        EndOfFile
    }
}
