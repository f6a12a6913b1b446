using System.ServiceModel;

namespace Project
{
    using PRIRORA.ProjectLib;

    /// <summary>
    /// Интерфейс обертки класса ClientProject для использования на клиенте.
    /// </summary>
    public interface NetworkToken
    {
        /// <summary>
        /// Загрузить информацию о проекте на сервер.
        /// </summary>
        /// <param name="clientDetails">информация о проекте.</param> 
        /// <param name="operation">операция, которую нужно выполнить с проектом.</param> 
        void ConnectDomain(ProxyClientDetails clientDetails, CallbackOpType operation);
    }
}
