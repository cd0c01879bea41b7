/*
 * Lists the kinds of script; only uninstall is defined.
 */
namespace MMInstaller;

public enum ScriptType
{
    Uninstall
}
