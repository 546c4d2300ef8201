/*
 * Same members as Model.EyeSelect, but a separate type that needs casting.
 */
namespace PublicScripts.Model
{
    public enum EyeSelect { Left, Right, Binocular }  
}
