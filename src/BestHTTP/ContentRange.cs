namespace BestHTTP
{
    /// <summary>
    /// Represents value(s) of a content_range header.
    /// </summary>
    public sealed class ContentRange
    {
        /// <summary>
        /// First requested byte of the range.
        /// </summary>
        public int FirstBytePosition { get; private set; }

        /// <summary>
        /// Last byte of the range.
        /// </summary>
        public int LastBytePosition { get; private set; }

        /// <summary>
        /// Complete size of the entity.
        /// </summary>
        public int ContentLength { get; private set; }

        /// <summary>
        /// False when the range is invalid.
        /// </summary>
        public bool IsValid { get; private set; }
        #region Constructors

        internal ContentRange()
        {
            // A length of -1 marks the total size as unknown; no span is set.
            this.ContentLength = -1;
            this.IsValid = false;
        }

        internal ContentRange(int contentLength)
        {
            this.ContentLength = contentLength;
            // Only the total size is known here, so no span is usable and both positions stay 0.
            this.IsValid = false;
        }

        internal ContentRange(int firstBytePosition, int lastBytePosition, int contentLength)
        {
            this.FirstBytePosition = firstBytePosition;
            this.LastBytePosition = lastBytePosition;
            this.ContentLength = contentLength;

            // Positions are zero-based and inclusive, so the last byte must fall inside the
            // entity: 0-499/500 is valid, 0-500/500 is not. A reversed span such as 10-5 is also
            // invalid.
            this.IsValid = (this.FirstBytePosition <= this.LastBytePosition) && (this.ContentLength > this.LastBytePosition);
        }
        #endregion

        /// <summary>
        /// Return with a string formatted like "first-last/length (valid: true/false)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}/{2} (valid: {3})", this.FirstBytePosition, this.LastBytePosition, this.ContentLength, this.IsValid);
        }
    }
}
