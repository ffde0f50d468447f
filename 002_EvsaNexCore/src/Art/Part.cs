/*
 * Abstract base record: each derived part carries a Paint and compares by value.
 */
namespace EvsaNex.Core.Art;

public abstract record Part(Paint Paint);
