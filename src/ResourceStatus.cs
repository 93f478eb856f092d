/*
 * Generic result holder that carries a success flag, a message and a payload of type T.
 */
using System.Runtime.InteropServices;

namespace CredentialForms
{
    [ClassInterface(ClassInterfaceType.None)]
    public class ResourceStatus<T>
    {
        public bool success { get; set; }
        public string message { get; set; }

        public T resource { get; set; }

    }
}
