namespace Privobex.AlreFen;

/// <summary>
/// Tasks that privileges grant; each value is the Task_Id of the Tasks row of the same name.
/// The SDK's task checks read this type through AlreFenSdkConfig's SecuredTaskType.
/// </summary>
public enum AlreFenSecuredTask
{
    Feeds_Read = 1
}
