namespace EvsaNex.Core.Manifest;

///<summary>How a notes line should be drawn. Unmarked text is <see cref="Paragraph"/>.</summary>
public enum NotesLineKind
{
  ///<summary>The document's own title (<c>==== ... ====</c>). At most one per document.</summary>
  Title,
  ///<summary>A major block, in the release-note voice (<c>=== ... ===</c>).</summary>
  Section,
  ///<summary>A minor block, below <see cref="Section"/> (<c>== ... ==</c>).</summary>
  Heading,
  ///<summary>A minor block, below <see cref="Heading"/> (<c>= ... =</c>).</summary>
  Subheading,
  ///<summary>Plain, as-is body text.</summary>
  Paragraph,
  ///<summary>An item, prefixed <c>- </c> in the source.</summary>
  Bullet,
  ///<summary>Indented extra detail under the previous line.</summary>
  Detail
}
