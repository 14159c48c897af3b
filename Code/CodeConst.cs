/*
 * Defines SmartLoyalty's code tables as nested static classes of CodeItem values, each built by
 * the Item helper from a code, a Spanish display name and a description. Each Code is the nameof
 * of its own field, so it equals the member name and changes if the field is renamed. Codes are
 * unique only within one nested class: Scope.Customer and StaffRole.Customer both carry
 * "Customer", and Attribute.Scope also uses "Scope". A code alone therefore doesn't tell which
 * table it came from. Only EventType and StaffRole expose Values(), and each lists its members by
 * hand.
 */
using System.Collections.Generic;
using VallaLio.Seed.CodeTable;

namespace VallaLio.Solution.SmartLoyalty.Code
{
    /// <summary>
    /// Code tables of SmartLoyalty. Each item's Code is the member's own name.
    /// </summary>
    public static class CodeConst
    {
        /// <summary>
        /// This is the shared factory for every item below. It builds a new CodeItem through an
        /// object initializer, and since the fields are static readonly, each is assigned once when
        /// its class is initialized.
        /// </summary>
        private static CodeItem Item(string code, string name, string description)
        {
            return new CodeItem { Code = code, Name = name, Description = description };
        }

        /// <summary>Applications registered in the user management service.</summary>
        public static class Application
        {
            /// <summary>
            /// The code and the name are the same text here, "SmartLoyalty".
            /// </summary>
            public static readonly CodeItem SmartLoyalty = Item(nameof(SmartLoyalty), "SmartLoyalty", "Aplicación SmartLoyalty");
        }

        /// <summary>Attributes kept on a user.</summary>
        public static class Attribute
        {
            /// <summary>
            /// Each attribute code equals its field name; for example, FranchiseGroupId carries
            /// "FranchiseGroupId".
            /// </summary>
            public static readonly CodeItem CustomerId = Item(nameof(CustomerId), "Cliente", "Identificador del cliente");
            public static readonly CodeItem FranchiseGroupId = Item(nameof(FranchiseGroupId), "Franquicia", "Identificador de la franquicia");
            public static readonly CodeItem FranchiseStaffId = Item(nameof(FranchiseStaffId), "Personal de franquicia", "Identificador del personal de la franquicia");
            public static readonly CodeItem GroupStaffId = Item(nameof(GroupStaffId), "Personal del grupo", "Identificador del personal del grupo");
            public static readonly CodeItem PersonId = Item(nameof(PersonId), "Persona", "Identificador de la persona");
            /// <summary>
            /// Inside Attribute, nameof(Scope) resolves to this field rather than the nested Scope
            /// class. Both are named Scope, so the code is "Scope" either way.
            /// </summary>
            public static readonly CodeItem Scope = Item(nameof(Scope), "Ámbito", "Ámbito del usuario");
            public static readonly CodeItem StaffId = Item(nameof(StaffId), "Personal", "Identificador del personal");
            /// <summary>
            /// StaffRole and StaffType here share their names with nested classes below. As with
            /// Scope, the codes are the plain names "StaffRole" and "StaffType".
            /// </summary>
            public static readonly CodeItem StaffRole = Item(nameof(StaffRole), "Rol", "Rol del personal");
            public static readonly CodeItem StaffType = Item(nameof(StaffType), "Tipo de personal", "Tipo de personal");
        }

        /// <summary>Kinds of calendar day.</summary>
        public static class CalendarDateType
        {
            /// <summary>
            /// CalendarDateType has a single kind.
            /// </summary>
            public static readonly CodeItem Holiday = Item(nameof(Holiday), "Feriado", "Día feriado");
        }

        /// <summary>Events that are logged or that move a customer's points.</summary>
        public static class EventType
        {
            public static readonly CodeItem AsignPointsToEmployee = Item(nameof(AsignPointsToEmployee), "Puntos a empleado", "Asignación de puntos a empleado");
            public static readonly CodeItem BonusByCampaignPromotionalCode = Item(nameof(BonusByCampaignPromotionalCode), "Bonificación por código promocional", "Bonificación por código promocional de campaña");
            public static readonly CodeItem BonusByComplementaryDataForm = Item(nameof(BonusByComplementaryDataForm), "Bonificación por datos complementarios", "Bonificación por formulario de datos complementarios");
            public static readonly CodeItem BonusByExtraDataForm = Item(nameof(BonusByExtraDataForm), "Bonificación por datos extra", "Bonificación por formulario de datos extra");
            /// <summary>
            /// According to the descriptions, exchanges discount points and
            /// ReturnPointsByExchageInvalidation gives them back. Purchases earn points, and
            /// RemovePointsBySaleInvalidation takes them away.
            /// </summary>
            public static readonly CodeItem DiscountPointsByExchange = Item(nameof(DiscountPointsByExchange), "Canje", "Descuento de puntos por canje");
            public static readonly CodeItem EarnPointsByBuying = Item(nameof(EarnPointsByBuying), "Compra", "Puntos ganados por compra");
            public static readonly CodeItem GiftToCustomer = Item(nameof(GiftToCustomer), "Regalo", "Regalo de puntos al cliente");
            public static readonly CodeItem NewBranchOffice = Item(nameof(NewBranchOffice), "Alta de sucursal", "Alta de sucursal");
            public static readonly CodeItem NewCustomer = Item(nameof(NewCustomer), "Alta de cliente", "Alta de cliente");
            public static readonly CodeItem RemovePointsBySaleInvalidation = Item(nameof(RemovePointsBySaleInvalidation), "Anulación de compra", "Quita de puntos por anulación de compra");
            public static readonly CodeItem ReturnPointsByExchageInvalidation = Item(nameof(ReturnPointsByExchageInvalidation), "Anulación de canje", "Devolución de puntos por anulación de canje");

            /// <summary>
            /// Each call returns a new array of all eleven EventType items in declaration order.
            /// The array holds the same static instances, not copies. An item declared above
            /// appears here only if it is also added to this list.
            /// </summary>
            public static IEnumerable<CodeItem> Values()
            {
                return new[]
                {
                    AsignPointsToEmployee, BonusByCampaignPromotionalCode, BonusByComplementaryDataForm,
                    BonusByExtraDataForm, DiscountPointsByExchange, EarnPointsByBuying, GiftToCustomer,
                    NewBranchOffice, NewCustomer, RemovePointsBySaleInvalidation, ReturnPointsByExchageInvalidation
                };
            }
        }

        /// <summary>Results of evaluating a sale for gifts.</summary>
        public static class GiftResultTypeTable
        {
            /// <summary>
            /// Five possible outcomes. Unlike EventType, this table has no Values method, so
            /// callers must name each item.
            /// </summary>
            public static readonly CodeItem IsPendingCustomer = Item(nameof(IsPendingCustomer), "Cliente pendiente", "El cliente aún no está afiliado");
            public static readonly CodeItem NotConsumeProducts = Item(nameof(NotConsumeProducts), "Sin productos", "La compra no consume los productos de la promoción");
            public static readonly CodeItem WonChanceGift = Item(nameof(WonChanceGift), "Regalo por azar", "El cliente ganó un regalo por azar");
            public static readonly CodeItem WonPromotionGift = Item(nameof(WonPromotionGift), "Regalo de promoción", "El cliente ganó el regalo de la promoción");
            public static readonly CodeItem WonSecondaryGift = Item(nameof(WonSecondaryGift), "Regalo secundario", "El cliente ganó un regalo secundario");
        }

        /// <summary>Kinds of location.</summary>
        public static class LocationType
        {
            public static readonly CodeItem City = Item(nameof(City), "Ciudad", "Ciudad");
            public static readonly CodeItem Country = Item(nameof(Country), "País", "País");
            /// <summary>
            /// The description of State covers both a province and a state.
            /// </summary>
            public static readonly CodeItem State = Item(nameof(State), "Provincia", "Provincia o estado");
        }

        /// <summary>What a promotion applies to.</summary>
        public static class PromotionApplyTypeTable
        {
            /// <summary>
            /// The codes reuse entity names such as "BranchOffice" and "Region", the same texts as
            /// the Attribute-free entity names elsewhere.
            /// </summary>
            public static readonly CodeItem BranchOffice = Item(nameof(BranchOffice), "Sucursal", "La promoción se aplica a sucursales");
            public static readonly CodeItem FranchiseGroup = Item(nameof(FranchiseGroup), "Franquicia", "La promoción se aplica a franquicias");
            public static readonly CodeItem Location = Item(nameof(Location), "Localidad", "La promoción se aplica a localidades");
            public static readonly CodeItem Region = Item(nameof(Region), "Región", "La promoción se aplica a regiones");
        }

        /// <summary>Names of the values that reports return.</summary>
        public static class ReportAttribute
        {
            public static readonly CodeItem CustomerCountTotal = Item(nameof(CustomerCountTotal), "Clientes", "Total de clientes");
            public static readonly CodeItem ExchangePointsTotal = Item(nameof(ExchangePointsTotal), "Puntos canjeados", "Total de puntos canjeados");
            public static readonly CodeItem ExchangesCountTotal = Item(nameof(ExchangesCountTotal), "Canjes", "Total de canjes");
            /// <summary>
            /// The per-level pending totals (levels 1 to 3) and the overall PendingsCountTotal are
            /// separate codes.
            /// </summary>
            public static readonly CodeItem Level1PendingsCountTotal = Item(nameof(Level1PendingsCountTotal), "Pendientes nivel 1", "Total de pendientes de nivel 1");
            public static readonly CodeItem Level2PendingsCountTotal = Item(nameof(Level2PendingsCountTotal), "Pendientes nivel 2", "Total de pendientes de nivel 2");
            public static readonly CodeItem Level3PendingsCountTotal = Item(nameof(Level3PendingsCountTotal), "Pendientes nivel 3", "Total de pendientes de nivel 3");
            public static readonly CodeItem PendingsCountTotal = Item(nameof(PendingsCountTotal), "Pendientes", "Total de pendientes");
            /// <summary>
            /// Per the descriptions, PointsDue covers the report's period and PointsDueToDate
            /// everything up to the date.
            /// </summary>
            public static readonly CodeItem PointsDue = Item(nameof(PointsDue), "Puntos adeudados", "Puntos adeudados del período");
            public static readonly CodeItem PointsDueToDate = Item(nameof(PointsDueToDate), "Puntos adeudados a la fecha", "Puntos adeudados hasta la fecha");
            public static readonly CodeItem SalesPointsTotal = Item(nameof(SalesPointsTotal), "Puntos por compras", "Total de puntos por compras");
            /// <summary>
            /// SinceDate and ToDate name the bounds of the report's date range.
            /// </summary>
            public static readonly CodeItem SinceDate = Item(nameof(SinceDate), "Desde", "Fecha desde");
            public static readonly CodeItem ToDate = Item(nameof(ToDate), "Hasta", "Fecha hasta");
        }

        /// <summary>Roles registered in the user management service.</summary>
        public static class Role
        {
            /// <summary>
            /// This code differs from StaffRole.FranchiseGroupAdmin's "FranchiseGroupAdmin", yet
            /// both show the name "Administrador de franquicia". Compare Code, not Name, to tell
            /// them apart.
            /// </summary>
            public static readonly CodeItem SmartLoyaltyFranchiseGroupAdmin = Item(nameof(SmartLoyaltyFranchiseGroupAdmin), "Administrador de franquicia", "Administrador de franquicia de SmartLoyalty");
        }

        /// <summary>Scopes of a user.</summary>
        public static class Scope
        {
            /// <summary>
            /// Its code is "Customer", the same as StaffRole.Customer.
            /// </summary>
            public static readonly CodeItem Customer = Item(nameof(Customer), "Cliente", "Ámbito de cliente");
            public static readonly CodeItem Franchise = Item(nameof(Franchise), "Franquicia", "Ámbito de franquicia");
            public static readonly CodeItem Group = Item(nameof(Group), "Grupo", "Ámbito de grupo");
        }

        /// <summary>Roles of the staff.</summary>
        public static class StaffRole
        {
            public static readonly CodeItem Customer = Item(nameof(Customer), "Cliente", "Cliente");
            public static readonly CodeItem FranchiseGroupAdmin = Item(nameof(FranchiseGroupAdmin), "Administrador de franquicia", "Administrador de franquicia");
            public static readonly CodeItem GroupEmployee = Item(nameof(GroupEmployee), "Empleado del grupo", "Empleado del grupo");

            /// <summary>
            /// Each call returns a new three-item array in declaration order, holding all the
            /// StaffRole items.
            /// </summary>
            public static IEnumerable<CodeItem> Values()
            {
                return new[] { Customer, FranchiseGroupAdmin, GroupEmployee };
            }
        }

        /// <summary>Kinds of staff.</summary>
        public static class StaffType
        {
            /// <summary>
            /// The codes are "FranchiseStaff" and "GroupStaff"; Attribute.StaffType carries the
            /// name of this table.
            /// </summary>
            public static readonly CodeItem FranchiseStaff = Item(nameof(FranchiseStaff), "Personal de franquicia", "Personal de franquicia");
            public static readonly CodeItem GroupStaff = Item(nameof(GroupStaff), "Personal del grupo", "Personal del grupo");
        }

        /// <summary>Kinds of unique identifier of a user.</summary>
        public static class UidType
        {
            /// <summary>
            /// UidType has one kind.
            /// </summary>
            public static readonly CodeItem FranchiseGroupCode = Item(nameof(FranchiseGroupCode), "Código de franquicia", "Código de franquicia");
        }
    }
}
