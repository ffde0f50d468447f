using System.Text;
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Steam;

/// <summary>
/// Reads Valve's key/value text format (the one Steam's registry and library files are written in).
/// </summary>
/// <remarks>
/// The format is small enough to read to the end: a key is a quoted string or a bare word, a value is
/// a quoted string or a block delimited by braces, and every block maps keys to values or to nested
/// blocks. Keys can repeat, so a node keeps its children in order and can return all of them. Braces
/// inside a quoted string are part of the string, which is why the tokenizer reads quoting rather than
/// counting braces.
/// </remarks>
public static class VdfParser
{
    /// <summary>
    /// How deeply blocks may nest before the text is rejected.
    /// </summary>
    /// <remarks>
    /// The parser descends one stack frame per block: text that opened blocks without closing them
    /// would otherwise run out of stack and end the process, which is not a failure a caller can
    /// report as a problem.
    /// </remarks>
    public const int MaxDepth = 32;

    /// <summary>
    /// Parses VDF text into its root node.
    /// </summary>
    /// <param name="text">The text to read; it must obey the format.</param>
    /// <returns>
    /// The root node, whose children are the top-level entries; its key is empty.
    /// </returns>
    /// <exception cref="FormatException">
    /// The text breaks the format: a quote left open, a block left open or a '}' with nothing to close,
    /// nested deeper than <see cref="MaxDepth"/>, or a key with nothing after it.
    /// </exception>
    public static VdfNode Parse(string text)
    {
        // The tokenizer is pulled one token at a time, so a format error surfaces at the point it
        // is reached rather than after a full scan.
        var tokens = new Tokenizer(text);
        var root = new VdfNode(string.Empty);
        // Depth zero marks the root: only there may the text end, and only there is a '}' an
        // error.
        ParseChildren(tokens, root, depth: 0);
        return root;
    }

    /// <summary>
    /// Parses a file, or returns <c>null</c> when there is nothing to read.
    /// </summary>
    /// <remarks>
    /// A missing file means "not there" and sends the caller to the next place Steam could be.
    /// </remarks>
    /// <param name="path">The file to read.</param>
    /// <param name="log">
    /// Where to write a file that exists but cannot be read, since that is a damaged install rather
    /// than a normal miss; omit it for no record.
    /// </param>
    /// <returns>The root node, or <c>null</c> when there is no file to read.</returns>
    public static VdfNode? TryParseFile(string path, ILog? log = null)
    {
        try
        {
            // Sharing read, write and delete lets the file be read while another process holds it
            // open for writing or replaces it.
            using var stream = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            // The reader detects a byte-order mark and otherwise decodes as UTF-8.
            using var reader = new StreamReader(stream);
            return Parse(reader.ReadToEnd());
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            return null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or FormatException)
        {
            log?.Error($"Steam file unreadable, taken as absent: {path}", exception);
            return null;
        }
    }

    private static void ParseChildren(Tokenizer tokens, VdfNode parent, int depth)
    {
        // Only the root may see the end of the text; a nested block must be closed by its own '}'.
        var isRoot = depth == 0;

        while (true)
        {
            var token = tokens.Next();

            switch (token.Kind)
            {
                case TokenKind.End:
                    if (!isRoot)
                    {
                        throw new FormatException("Unexpected end of VDF text: a '}' is missing.");
                    }

                    return;

                case TokenKind.Close:
                    if (isRoot)
                    {
                        throw new FormatException("Unexpected '}' at the top level of the VDF text.");
                    }

                    return;

                case TokenKind.Open:
                    throw new FormatException("A VDF block has no key.");
            }

            // A key is any text token; whether it heads a block or a plain value depends on the
            // token after it.
            var keyToken = token;
            var valueToken = tokens.Next();

            if (valueToken.Kind == TokenKind.Open)
            {
                // Depth counts blocks already open, so with MaxDepth 32 blocks at depths 0 through
                // 31 are accepted and a 33rd nested one is refused.
                if (depth >= MaxDepth)
                {
                    // Parse descends one frame per block, so unlimited nesting is stack exhaustion.
                    throw new FormatException($"VDF blocks nested deeper than {MaxDepth} levels.");
                }

                // The block is added to its parent only after its whole body parsed, so a failure
                // inside never leaves a half-built child attached.
                var block = new VdfNode(keyToken.Text);
                ParseChildren(tokens, block, depth + 1);
                parent.Children.Add(block);
                continue;
            }

            // An End or Close right after a key leaves the key with no value, as does a '}' at
            // this point.
            if (valueToken.Kind != TokenKind.Text)
            {
                throw new FormatException($"The VDF key '{keyToken.Text}' has no value.");
            }

            parent.Children.Add(new VdfNode(keyToken.Text, valueToken.Text));
        }
    }

    /// <summary>
    /// A token and what it spans.
    /// </summary>
    private readonly record struct Token(TokenKind Kind, string Text);

    /// <summary>
    /// Splits the text into tokens, skipping whitespace and comments.
    /// </summary>
    private sealed class Tokenizer
    {
        private readonly string _text;
        private int _position;

        public Tokenizer(string text)
        {
            _text = text;
        }

        public Token Next()
        {
            while (true)
            {
                // Whitespace and comments may sit between any two tokens, including before the
                // end.
                SkipWhitespaceAndComments();

                if (_position >= _text.Length)
                {
                    return new Token(TokenKind.End, string.Empty);
                }

                var character = _text[_position];

                if (character == '{')
                {
                    _position++;
                    return new Token(TokenKind.Open, "{");
                }

                if (character == '}')
                {
                    _position++;
                    return new Token(TokenKind.Close, "}");
                }

                if (character == '"')
                {
                    // Quoted text is returned even when empty, so an empty quoted key or value
                    // stays a real token.
                    return new Token(TokenKind.Text, ReadQuoted());
                }

                // A bare word stops at whitespace or a quote or brace, so it can never be empty
                // here.
                var word = ReadBare();

                // Bare tokens in square brackets carry no key or value of their own, so they are
                // stepped over rather than sent on as keys.
                if (word.StartsWith('[') && word.EndsWith(']'))
                {
                    // Looping rather than returning means a bracketed word followed by the end
                    // still yields End.
                    continue;
                }

                return new Token(TokenKind.Text, word);
            }
        }

        private void SkipWhitespaceAndComments()
        {
            while (_position < _text.Length)
            {
                var character = _text[_position];

                if (char.IsWhiteSpace(character))
                {
                    _position++;
                    continue;
                }

                // A lone '/' is not a comment and falls through to be read as part of a bare word.
                if (character == '/' && _position + 1 < _text.Length && _text[_position + 1] == '/')
                {
                    // The newline itself is left for the whitespace skip on the next pass.
                    while (_position < _text.Length && _text[_position] != '\n')
                    {
                        _position++;
                    }

                    continue;
                }

                return;
            }
        }

        private string ReadQuoted()
        {
            var builder = new StringBuilder();
            // Steps over the opening quote; Next only calls this when the current character is
            // '"'.
            _position++;

            while (_position < _text.Length)
            {
                var character = _text[_position++];

                if (character == '"')
                {
                    return builder.ToString();
                }

                // A backslash as the last character has nothing after it and is kept as a plain
                // backslash.
                if (character == '\\' && _position < _text.Length)
                {
                    var escaped = _text[_position++];

                    switch (escaped)
                    {
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case '\\':
                            builder.Append('\\');
                            break;
                        case '"':
                            builder.Append('"');
                            break;
                        default:
                            // Unknown escapes keep both characters, so a Windows path such as
                            // C:\Games stays C:\Games.
                            builder.Append('\\').Append(escaped);
                            break;
                    }

                    continue;
                }

                builder.Append(character);
            }

            // Reaching the end of the text without a closing quote is a format error rather than a
            // truncated value.
            throw new FormatException("Unterminated quoted string in VDF text.");
        }

        private string ReadBare()
        {
            var start = _position;

            while (_position < _text.Length)
            {
                var character = _text[_position];

                if (char.IsWhiteSpace(character) || character == '"' || character == '{' || character == '}')
                {
                    break;
                }

                _position++;
            }

            return _text[start.._position];
        }
    }

    private enum TokenKind
    {
        Text,
        Open,
        Close,
        End
    }
}
