using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.RoutingEngine.Validation
{
    /// <summary>
    /// Computes the validation verdict once, at construction, from the permission set and the
    /// routes to or from the redirected target; later changes to either are not reflected in
    /// Result.
    /// </summary>
    public sealed class ClientValidator
    {
        private readonly PRIRORA.SolraLor.Permissions.PermissionsManager permissionsManager;
        
        public Address TargetAddress { get;  private set; }

        public Permission Permission { get;  private set; }

        public Address ClientAddress { get; private set; }

        public Route[] RoutesInvolvingTarget { get; private set; }

        public ValidationCodes Result { get;  private set; }

        internal ClientValidator(Address clientAddress, Address targetAddress)
        {
            permissionsManager = PRIRORA.SolraLor.NetManager.Instance.Permissions;
            ClientAddress = clientAddress;
            TargetAddress = targetAddress;

            // Existing routes are looked up against the redirected domain, while permissions are
            // matched against TargetAddress as given, so the two can refer to different addresses.
            Domain target = PRIRORA.SolraLor.NetManager.Instance.Domains.Redirector.GetRedirectedDomain(targetAddress);
            RoutesInvolvingTarget = RouteDatabase.Instance.GetRoutesToOrFrom(target.Address).ToArray();

            Result = Validate();
        }

        
        /// <summary>
        /// Возвращает коды проверки, определяющие, разрешают ли Permissions создание указанного маршрута.
        /// </summary>
        private ValidationCodes Validate()
        {
            /*
             * Объяснение к алгоритму:
             * 
             * Нужно проверить, разрешено ли создание маршрута. Для этого составляется набор разрешений применимых к маршруту и проверяется на:
             * 
             * 1) Наличия чужой эксклюзивной привязки в любую сторону - если обнаружена, отказать в доступе без вариантов
             * 
             * 2) Наличие существующих маршрутов гостей и владельцев, которые переопределяют эту привязку или переопределяются ею
             */

            // Получаем разрешения которые применяются к этому конечному адресу
            Permission[] targetDomains = permissionsManager.Permissions
                                                             .TargetingDomainsWithin(TargetAddress)
                                                             .ToArray();
            // Нет разрешений = нет валидации = Permitted
            if (targetDomains.Length == 0)
            {
                // With no permission covering the target, the client is treated as an
                // override-priority owner with limited control, so callers always see a non-null
                // Permission once the constructor returns.
                Permission = CreateDefaultPermission();
                return ValidationCodes.Permitted;
            }

            // Исключительность
            ValidationCodes exclusivityResult = targetDomains.CheckExclusivity(ClientAddress);
            // Another client's exclusive binding ends validation at once, and Permission is left
            // unset in this case.
            if (exclusivityResult.HasBitFlag(ValidationCodes.Exclusive)) return exclusivityResult;
            

            // Permissions exist for the target but none concern this client, which is treated the
            // same as having no permissions.
            Permission[] applyingDomains = targetDomains.ApplyingTo(ClientAddress).ToArray();

            if (applyingDomains.Length == 0)
            {
                Permission = CreateDefaultPermission();
                return ValidationCodes.Permitted;
            }

            // Разрешения отсортированны по домену, верхний - наиболее приоритетный
            Permission = applyingDomains.OrderByDomain().First();

            // With no existing routes there is nothing to override or flag, so the chosen
            // permission alone decides.
            if (RoutesInvolvingTarget.Length == 0) return ValidationCodes.Permitted;


            // Обнаружены существующие маршруты
            ValidationCodes res = ValidationCodes.Permitted;
            // Owner and guest sets are drawn from all permissions on the target, not only the
            // client's, so routes made by other clients are found through them.
            Permission[] ownerDomains = targetDomains.WithOwnerLevel(OwnerLevel.Owner)
                                                     .ToArray();
            Route[] ownerRoutes = RoutesInvolvingTarget.CrossReferenceByClient(ownerDomains).ToArray();
            Permission[] guestDomains = targetDomains.WithOwnerLevel(OwnerLevel.Guest).ToArray();

            switch (Permission.OwnerLevel)
            {
                    // Гостевая привязка
                case OwnerLevel.Guest:
                    // Если есть гостевые маршруты с приоритетом override - эта привязка переопределена
                    if (RoutesInvolvingTarget
                        .CrossReferenceByClient(guestDomains.WithPriority(Priority.Override))
                        .Any())
                    {
                        // A guest binding is marked overridden when any guest route made under an
                        // override-priority guest permission already exists; the result still
                        // carries Permitted.
                        res |= ValidationCodes.Overriden | ValidationCodes.ExistingGuestRoutes;
                    }
                    // Если есть маршруты созданные родительской привязкой
                    if (ownerDomains.Length != 0 && ownerRoutes.Length != 0)
                    {
                        res |= ValidationCodes.ExistingOwnerRoutes;
                        }
                    return res;
                    // Если обнаружены гостевые маршруты - они отмечаются для родительской привязки
                case OwnerLevel.Owner:
                    // For an owner binding, guest routes are only flagged, never treated as
                    // overriding it.
                    if (RoutesInvolvingTarget.CrossReferenceByClient(guestDomains).Any())
                    {
                        res |= ValidationCodes.ExistingGuestRoutes;
                    }
                    // Если есть маршруты созданные родительской привязкой
                    if (ownerDomains.Length != 0 && ownerRoutes.Length != 0)
                    {
                        switch (Permission.Priority)
                        {
                                // Приоритет по умолчанию переопределяется маршрутами владельцев с приоритетом override
                            case Priority.Default:
                                // A default-priority owner loses to existing owner routes made
                                // under override priority.
                                if (ownerRoutes.CrossReferenceByClient(ownerDomains.WithPriority(Priority.Override)).Any())
                                {
                                            res |= ValidationCodes.Overriden | ValidationCodes.ExistingOwnerRoutes; // Есть маршруты отменяющие эту привязку
                                }
                                break;
                                // Override приоритет отмечает существующие маршруты владельцев
                            case Priority.Override:
                                // An override-priority owner takes precedence, so existing owner
                                // routes are only flagged for replacement.
                                res |= ValidationCodes.ExistingOwnerRoutes;
                                break;
                            default:
                                PriroraAssert.Assert(false, "Invalid priority level for permission " + Permission);
                                break;
                        }
                    }
                    return res;
                default:
                    PriroraAssert.Assert(false, "Invalid ownership level for permission " + Permission);
                    // None lacks the Permitted flag, so an unknown ownership level leads callers
                    // to refuse the route.
                    return ValidationCodes.None;
            }


        }


        /// <summary>
        /// Формирует разрешение по умолчанию для клиента без применимых разрешений.
        /// </summary>
        private Permission CreateDefaultPermission()
        {
            return new Permission(ClientAddress, TargetAddress, OwnerLevel.Owner, Priority.Override, ControlLevel.Limited);
        }
    }
}
