/*
 * Turns an exception into a serializable record of its type name and message. The constructor
 * recurses into InnerException, so each nested cause becomes its own RemoteException down to the
 * end of the chain.
 */
using System.ServiceModel;

namespace TorleLix.Remote.Data;

[RemoteAccess(HttpMethod.OPTIONS | HttpMethod.GET)]
public class RemoteException : RemoteBaseClass
{

    public RemoteException(Exception ex) : base(nameof(RemoteException))
    {
        Type = ex.GetType().Name;
        Message = ex.Message;
        if (ex.InnerException != null)
        {
            InnerException = new RemoteException(ex.InnerException);
        }
    }

    [DataMember]
    public string Message { get; private set; }

    [DataMember]
    public string Type { get; private set; }

    [DataMember]
    public RemoteException? InnerException { get; private set; }

}
