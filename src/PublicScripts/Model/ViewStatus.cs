/*
 * A two-member ViewStatus, separate from the global ViewStatus despite shared names.
 */
namespace PublicScripts.Model
{
    public enum ViewStatus { Evaluation, ApplicationQuit }  
}
