/*
 * Builds indented plain-text dumps. BeginSection writes a header at the current tab depth and
 * indents later lines, while EndSection removes one level, so calls must be paired.
 */
using System.Text;

public class FeedbackDump
{
    public string Text => stringBuilder.ToString();

    int indent = 0;
    StringBuilder stringBuilder = new StringBuilder();

    public void BeginSection(string name)
    {
        for (int i = 0; i < indent; i++)
            stringBuilder.Append('\t');
        stringBuilder.Append(name);
        stringBuilder.Append('\n');
        indent++;
    }

    public void EndSection()
    {
        indent--;
    }

    public void AddValue(string value)
    {
        for (int i = 0; i < indent; i++)
            stringBuilder.Append('\t');
        stringBuilder.Append(value);
        stringBuilder.Append('\n');
    }
}
