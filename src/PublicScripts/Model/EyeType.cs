/*
 * Same members as Model.EyeType, but a separate type that needs casting.
 */
namespace PublicScripts.Model
{
    public enum EyeType { Default, OneEye, TwoEyes }
}
