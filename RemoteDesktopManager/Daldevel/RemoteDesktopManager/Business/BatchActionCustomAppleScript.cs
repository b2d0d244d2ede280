/*
 * Batch action that runs a user-written AppleScript against each selected entry. Setup asks once
 * for the script text and, for non-administrators, refuses scripts whose lowercased text matches
 * the password, group or security patterns. Execute hands each connection to ExecuteNestedScript,
 * which prefixes a line binding _connection to the entry's ID and runs the text through
 * NSAppleScript. It then fills status and message from the returned descriptor or the error
 * dictionary.
 */
using System.Text;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Managers;
using AppKit;
using Client;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionCustomAppleScript : BaseBatchAction
{
    public BatchActionCustomAppleScript()
    {
        SmallImage = ImageResources.MacroScriptAppleScriptSmall;
        LargeImage = ImageResources.MacroScriptAppleScriptLarge;
    }

    public override string Name => Properties.UIResources.mnuCustomAppleScript;

    /// <summary>
    /// Any entry the user may edit qualifies; the check waits synchronously on the CanEdit task.
    /// </summary>
    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (!EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        return true;
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult { ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown };

        // A wrong or missing parameter is reported as Error with the null-parameter message.
        if (batchActionParameter is not BatchActionCustomAppleScriptParameter parameter)
        {
            batchActionResult.Message = Properties.MsgResources.NullParameter;
            batchActionResult.Status = BatchActionResultStatus.Error;

            return batchActionResult;
        }

        ExecuteNestedScript(connection, parameter, batchActionResult);

        return batchActionResult;
    }

    public override BatchActionParameter Setup(Connection[] connections)
    {
        string result = Kernel.UIService.GetBatchActionCustomAppleScript();

        if (string.IsNullOrEmpty(result))
        {
            return null;
        }

        var parameter = new BatchActionCustomAppleScriptParameter { Script = result };

        // Administrators skip the pattern checks. For anyone else, a single match shows a warning
        // and discards the script.
        if (!ConnectionManager.DataSource.Context.IsAdministrator && (IsPasswordEditCommand(parameter.Script) || IsGroupEditCommand(parameter.Script) || IsSecurityEditCommand(parameter.Script)))
        {
            Kernel.UIService.ShowWarningMessage(Properties.MsgResources.ScriptContainsUnsafeCode);
            return null;
        }

        return parameter;
    }

    private static string AppleEventDescriptorToString(NSAppleEventDescriptor eventDescriptor)
    {
        if (eventDescriptor == null)
        {
            return string.Empty;
        }

        // A descriptor with no items is treated as a scalar and quoted, e.g. text abc becomes
        // "abc".
        if (eventDescriptor.NumberOfItems < 1)
        {
            return "\"" + eventDescriptor.StringValue + "\"";
        }

        string result = " { ";

        // Descriptor items are indexed from 1 to NumberOfItems inclusive. A two-item list of a and
        // b renders as { "a", "b" } with a space on each side of the braces.
        for (nint i = 1; i <= eventDescriptor.NumberOfItems; i++)
        {
            result += AppleEventDescriptorToString(eventDescriptor.DescriptorAtIndex(i));
            if (i < eventDescriptor.NumberOfItems)
            {
                result += ", ";
            }
        }

        result += " } ";
        return result;
    }

    private void ExecuteNestedScript(Connection connection, BatchActionCustomAppleScriptParameter parameter, BatchActionResult batchActionResult)
    {
        var tempSb = new StringBuilder();

        // The first line binds _connection to this entry so the user script can refer to it; a
        // blank line then separates it from the user text.
        tempSb.AppendLine("set _connection to entry id \"" + connection.ID + "\"");
        tempSb.AppendLine();
        tempSb.AppendLine(parameter.Script);

        var script = new NSAppleScript(tempSb.ToString());
        NSAppleEventDescriptor eventDescriptor = null;
        NSDictionary errorInfo = null;
        var message = new StringBuilder();

        try
        {
            // If the run throws, the catch sets Error with the exception text and returns before
            // any descriptor or error handling.
            eventDescriptor = script.ExecuteAndReturnError(out errorInfo);
        }
        catch (Exception e)
        {
            batchActionResult.Status = BatchActionResultStatus.Error;
            message.AppendLine(e.Message);
            batchActionResult.Message = message.ToString();
            return;
        }

        // A returned value is written to Message even on success; an empty rendering leaves
        // Message unset.
        if (eventDescriptor != null)
        {
            string eventMessage = AppleEventDescriptorToString(eventDescriptor);
            if (!string.IsNullOrEmpty(eventMessage))
            {
                message.AppendLine(eventMessage);
                batchActionResult.Message = message.ToString();
            }
        }

        // Only a non-empty error dictionary marks Error. Message, number and range lines are
        // appended when their keys exist, a missing message reads unknown, and the NSRange prefix
        // is stripped from the range.
        if (errorInfo != null && errorInfo.Count > 0)
        {
            batchActionResult.Status = BatchActionResultStatus.Error;
            message.AppendLine("error " + (errorInfo.ContainsKey(FoundationConstants.NSAppleScriptErrorMessage) ? errorInfo.ValueForKey(new NSString(FoundationConstants.NSAppleScriptErrorMessage)).ToString() : "unknown"));
            if (errorInfo.ContainsKey(FoundationConstants.NSAppleScriptErrorNumber))
            {
                message.AppendLine("number " + errorInfo.ValueForKey(new NSString(FoundationConstants.NSAppleScriptErrorNumber)));
            }

            if (errorInfo.ContainsKey(FoundationConstants.NSAppleScriptErrorRange))
            {
                message.AppendLine("range " + errorInfo.ValueForKey(new NSString(FoundationConstants.NSAppleScriptErrorRange)).ToString().Replace("NSRange: ", string.Empty));
            }

            batchActionResult.Message = message.ToString();
        }
        else
        {
            batchActionResult.Status = BatchActionResultStatus.Success;
        }
    }

    private bool IsGroupEditCommand(string script)
    {
        // Lowercasing first makes the pattern match .Group as well as ". group", i.e. a dot,
        // optional whitespace, then group.
        script = script.ToLower();

        // check whether the connection group is being set
        return Regex.Matches(script, "\\.\\s*group").Count > 0;
    }

    private bool IsPasswordEditCommand(string script)
    {
        script = script.ToLower();

        // Every passwordcontrolid also contains password, so equal counts mean all hits are
        // control ID references. For example, set passwordcontrolid gives 1 and 1 and passes,
        // while adding a password reference gives 2 and 1 and is flagged. Passphrase is flagged
        // anywhere.
        int passwordMatches = Regex.Matches(script, "password").Count;
        int passwordControlIdMatches = Regex.Matches(script, "passwordcontrolid").Count;

        return script.Contains("passphrase") || (script.Contains("password") && passwordMatches != passwordControlIdMatches);
    }

    private bool IsSecurityEditCommand(string script)
    {
        script = script.ToLower();

        // check whether a security property is being set
        return Regex.Matches(script, "of property \"security").Count > 0;
    }

    public class BatchActionCustomAppleScriptParameter : BatchActionParameter
    {
        public string Script { get; set; }
    }
}
