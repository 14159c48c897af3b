/*
 * Declares SmartLoyalty's fixed catalog of business rules as static read-only BusinessRuleItem
 * instances, grouped by area, each pairing a code with a Spanish message. Every Code comes from
 * nameof, so it equals the field name, and renaming a field changes the code carried by every
 * exception built from it. Callers turn a rule into an exception with NewBusinessException. In a
 * message that has {0}, the arguments fill it. With no arguments, the placeholder and the
 * whitespace before it are removed. Code and Message have private setters, and BusinessRuleItem
 * never reassigns them after construction, so each shared item keeps its values.
 */
namespace VallaLio.Solution.SmartLoyalty.Code
{
    /// <summary>
    /// Business rules of SmartLoyalty. Each rule's Code is the member's own name.
    /// </summary>
    public static class BusinessRulesCode
    {
        // Branch office
        public static readonly BusinessRuleItem BranchOfficeActivatedDateCannotBeMinorToday = new BusinessRuleItem(nameof(BranchOfficeActivatedDateCannotBeMinorToday), "La fecha de activación de la sucursal no puede ser anterior a hoy.");
        /// <summary>
        /// The placeholder takes the searched code. NewBusinessException("S01") gives "No existe
        /// una sucursal con el código S01.", while with no arguments the regex strips " {0}" and
        /// leaves "No existe una sucursal con el código.".
        /// </summary>
        public static readonly BusinessRuleItem BranchOfficeByCodeNotExists = new BusinessRuleItem(nameof(BranchOfficeByCodeNotExists), "No existe una sucursal con el código {0}.");
        /// <summary>
        /// There is no placeholder, so NewBusinessException returns this text unchanged with or
        /// without arguments. string.Format ignores extra arguments, and the regex finds nothing to
        /// remove.
        /// </summary>
        public static readonly BusinessRuleItem BranchOfficeDeactivateNote = new BusinessRuleItem(nameof(BranchOfficeDeactivateNote), "Debe indicar el motivo de la baja de la sucursal.");
        /// <summary>
        /// The message refuses deactivating a branch office that was never activated. A second
        /// deactivation has its own code, BranchOfficeIsAlreadyDeactivated, two fields below.
        /// </summary>
        public static readonly BusinessRuleItem BranchOfficeDeactivateWithoutActivate = new BusinessRuleItem(nameof(BranchOfficeDeactivateWithoutActivate), "No se puede dar de baja una sucursal que no fue activada.");
        /// <summary>
        /// Contrast with BranchOfficeShouldNotChangeActivate. This message reports activating an
        /// already active branch office, while that one reports trying to move the activation date
        /// of an active one.
        /// </summary>
        public static readonly BusinessRuleItem BranchOfficeIsAlreadyActivated = new BusinessRuleItem(nameof(BranchOfficeIsAlreadyActivated), "La sucursal ya está activada.");
        public static readonly BusinessRuleItem BranchOfficeIsAlreadyDeactivated = new BusinessRuleItem(nameof(BranchOfficeIsAlreadyDeactivated), "La sucursal ya está dada de baja.");
        /// <summary>
        /// The plain "does not exist" message names no code. BranchOfficeByCodeNotExists gives the
        /// missing branch office its code through {0}, so the two produce different texts and
        /// codes.
        /// </summary>
        public static readonly BusinessRuleItem BranchOfficeNotExists = new BusinessRuleItem(nameof(BranchOfficeNotExists), "La sucursal no existe.");
        /// <summary>
        /// Ownership by the franchise and fit with the operation (BranchOfficeNotValid, next) are
        /// separate codes, so a handler matching on Code can tell them apart.
        /// </summary>
        public static readonly BusinessRuleItem BranchOfficeNotForFranchise = new BusinessRuleItem(nameof(BranchOfficeNotForFranchise), "La sucursal no pertenece a la franquicia.");
        public static readonly BusinessRuleItem BranchOfficeNotValid = new BusinessRuleItem(nameof(BranchOfficeNotValid), "La sucursal no corresponde a la operación.");
        public static readonly BusinessRuleItem BranchOfficeShouldNotChangeActivate = new BusinessRuleItem(nameof(BranchOfficeShouldNotChangeActivate), "No se puede cambiar la fecha de activación de una sucursal activa.");

        // Campaign and promotional codes
        public static readonly BusinessRuleItem CampaignNotActive = new BusinessRuleItem(nameof(CampaignNotActive), "La campaña no está activa.");
        /// <summary>
        /// Three customer-side promotional code rules: the campaign's code limit exceeded, a code
        /// the customer may not apply, and the campaign already used by the customer
        /// (CustomerUsedPromotionalCode).
        /// </summary>
        public static readonly BusinessRuleItem CustomerExceedsPromotionalCodes = new BusinessRuleItem(nameof(CustomerExceedsPromotionalCodes), "El cliente superó la cantidad de códigos promocionales de la campaña.");
        public static readonly BusinessRuleItem CustomerNotApplyPromotionalCode = new BusinessRuleItem(nameof(CustomerNotApplyPromotionalCode), "El cliente no puede aplicar el código promocional.");
        public static readonly BusinessRuleItem CustomerUsedPromotionalCode = new BusinessRuleItem(nameof(CustomerUsedPromotionalCode), "El cliente ya usó un código promocional de la campaña.");
        /// <summary>
        /// PromotionalCodeInvalid and PromotionalCodeUsed speak of the code itself rather than of
        /// the customer.
        /// </summary>
        public static readonly BusinessRuleItem PromotionalCodeInvalid = new BusinessRuleItem(nameof(PromotionalCodeInvalid), "El código promocional no es válido.");
        public static readonly BusinessRuleItem PromotionalCodeUsed = new BusinessRuleItem(nameof(PromotionalCodeUsed), "El código promocional ya fue usado.");

        // Cards and pending customers
        public static readonly BusinessRuleItem CardAlreadyAssigned = new BusinessRuleItem(nameof(CardAlreadyAssigned), "La tarjeta ya está asignada.");
        public static readonly BusinessRuleItem CardExists = new BusinessRuleItem(nameof(CardExists), "La tarjeta ya existe.");
        public static readonly BusinessRuleItem CardNotExists = new BusinessRuleItem(nameof(CardNotExists), "La tarjeta no existe.");
        /// <summary>
        /// One argument names the points concept: "X" gives "El concepto de puntos X no existe.".
        /// With none, the result is "El concepto de puntos no existe.".
        /// </summary>
        public static readonly BusinessRuleItem CodePointsNotExists = new BusinessRuleItem(nameof(CodePointsNotExists), "El concepto de puntos {0} no existe.");
        /// <summary>
        /// The placeholder sits mid-sentence and is filled from the first argument; for example,
        /// "ventas" gives "La configuración de puntos de ventas es incorrecta.".
        /// </summary>
        public static readonly BusinessRuleItem ConfigPointsIncorrect = new BusinessRuleItem(nameof(ConfigPointsIncorrect), "La configuración de puntos de {0} es incorrecta.");
        /// <summary>
        /// Card mismatches are split by what the card was checked against. Here it is the
        /// customer's active card. CustomerCardPrevious covers another customer,
        /// CustomerIdAndCardNumberNotCompatible the customer id, and UidAndCardNumberNotCompatible
        /// the document.
        /// </summary>
        public static readonly BusinessRuleItem CustomerCardNumberDiffersFirstActivatedCard = new BusinessRuleItem(nameof(CustomerCardNumberDiffersFirstActivatedCard), "El número de tarjeta no coincide con la tarjeta activa del cliente.");
        public static readonly BusinessRuleItem CustomerCardPrevious = new BusinessRuleItem(nameof(CustomerCardPrevious), "La tarjeta ya pertenece a otro cliente.");
        public static readonly BusinessRuleItem CustomerIdAndCardNumberNotCompatible = new BusinessRuleItem(nameof(CustomerIdAndCardNumberNotCompatible), "El cliente y el número de tarjeta no se corresponden.");
        /// <summary>
        /// DeactivateCardNotBelongToBranchOffice and EditPendingCardNotBelongToBranchOffice tie the
        /// card to a branch office in their messages. DeactivatedCard and UsedCard report the
        /// card's own state instead.
        /// </summary>
        public static readonly BusinessRuleItem DeactivateCardNotBelongToBranchOffice = new BusinessRuleItem(nameof(DeactivateCardNotBelongToBranchOffice), "La tarjeta a dar de baja no pertenece a la sucursal.");
        public static readonly BusinessRuleItem DeactivateCardNotExists = new BusinessRuleItem(nameof(DeactivateCardNotExists), "La tarjeta a dar de baja no existe.");
        public static readonly BusinessRuleItem DeactivatedCard = new BusinessRuleItem(nameof(DeactivatedCard), "La tarjeta está dada de baja.");
        public static readonly BusinessRuleItem EditPendingCardNotBelongToBranchOffice = new BusinessRuleItem(nameof(EditPendingCardNotBelongToBranchOffice), "La tarjeta pendiente no pertenece a la sucursal.");
        public static readonly BusinessRuleItem InvalidCardNumber = new BusinessRuleItem(nameof(InvalidCardNumber), "El número de tarjeta no es válido.");
        public static readonly BusinessRuleItem InvalidatedPendingPointsAllReady = new BusinessRuleItem(nameof(InvalidatedPendingPointsAllReady), "Los puntos pendientes ya fueron anulados.");
        /// <summary>
        /// The message ends in ": {0}", so one argument is appended after the colon. With no
        /// argument, the regex removes " {0}" and the text ends at the colon.
        /// </summary>
        public static readonly BusinessRuleItem LinkPointPendigFail = new BusinessRuleItem(nameof(LinkPointPendigFail), "No se pudieron vincular los puntos pendientes: {0}");
        public static readonly BusinessRuleItem NoPointsAsgned = new BusinessRuleItem(nameof(NoPointsAsgned), "No se asignaron puntos.");
        /// <summary>
        /// PendingCustomerNotExists, PendingPointsNotExists and SpecialBranchOfficeNotExists each
        /// report a different missing pending item under its own code.
        /// </summary>
        public static readonly BusinessRuleItem PendingCustomerNotExists = new BusinessRuleItem(nameof(PendingCustomerNotExists), "El cliente pendiente no existe.");
        public static readonly BusinessRuleItem PendingNotGenerated = new BusinessRuleItem(nameof(PendingNotGenerated), "No se generó el pendiente de la tarjeta.");
        public static readonly BusinessRuleItem PendingPointsNotExists = new BusinessRuleItem(nameof(PendingPointsNotExists), "Los puntos pendientes no existen.");
        public static readonly BusinessRuleItem SpecialBranchOfficeNotExists = new BusinessRuleItem(nameof(SpecialBranchOfficeNotExists), "La sucursal de la tarjeta pendiente no existe.");
        public static readonly BusinessRuleItem UidAndCardNumberNotCompatible = new BusinessRuleItem(nameof(UidAndCardNumberNotCompatible), "El documento y el número de tarjeta no se corresponden.");
        public static readonly BusinessRuleItem UsedCard = new BusinessRuleItem(nameof(UsedCard), "La tarjeta ya fue usada.");

        // Customers, points, sales and exchanges
        public static readonly BusinessRuleItem CustomerBranchOfficeCodeInvalidOrMissing = new BusinessRuleItem(nameof(CustomerBranchOfficeCodeInvalidOrMissing), "El código de sucursal del cliente falta o no es válido.");
        /// <summary>
        /// CustomerConsumedPromotion refers to the promotion's gift already consumed.
        /// CustomerobtainedSecondaryGift, further down, reports a secondary gift obtained with the
        /// purchase.
        /// </summary>
        public static readonly BusinessRuleItem CustomerConsumedPromotion = new BusinessRuleItem(nameof(CustomerConsumedPromotion), "El cliente ya consumió el regalo de la promoción.");
        public static readonly BusinessRuleItem CustomerEnrolledNotExists = new BusinessRuleItem(nameof(CustomerEnrolledNotExists), "El usuario que inscribe al cliente no existe.");
        public static readonly BusinessRuleItem CustomerExists = new BusinessRuleItem(nameof(CustomerExists), "El cliente ya existe.");
        public static readonly BusinessRuleItem CustomerHasMaxExchangeChances = new BusinessRuleItem(nameof(CustomerHasMaxExchangeChances), "El cliente ya tiene el máximo de chances de canje.");
        public static readonly BusinessRuleItem CustomerNotExists = new BusinessRuleItem(nameof(CustomerNotExists), "El cliente no existe.");
        public static readonly BusinessRuleItem CustomerNotValid = new BusinessRuleItem(nameof(CustomerNotValid), "El cliente no corresponde a la operación.");
        /// <summary>
        /// Two points-shortage rules keep separate codes, one for an exchange and one (next) for
        /// invalidating a sale.
        /// </summary>
        public static readonly BusinessRuleItem CustomerPointsNotEnoughForExchange = new BusinessRuleItem(nameof(CustomerPointsNotEnoughForExchange), "El cliente no tiene puntos suficientes para el canje.");
        public static readonly BusinessRuleItem CustomerPointsNotEnoughForInvalidateSale = new BusinessRuleItem(nameof(CustomerPointsNotEnoughForInvalidateSale), "El cliente no tiene puntos suficientes para anular la compra.");
        public static readonly BusinessRuleItem CustomerobtainedSecondaryGift = new BusinessRuleItem(nameof(CustomerobtainedSecondaryGift), "El cliente obtuvo un regalo secundario con esta compra.");
        public static readonly BusinessRuleItem ExchangeNotValid = new BusinessRuleItem(nameof(ExchangeNotValid), "El canje no es válido.");
        /// <summary>
        /// Two refusals to invalidate an operation: one because it was already invalidated, and one
        /// (next) because the allowed period has passed.
        /// </summary>
        public static readonly BusinessRuleItem InvalidateOfInvalidatedOperation = new BusinessRuleItem(nameof(InvalidateOfInvalidatedOperation), "La operación ya fue anulada.");
        public static readonly BusinessRuleItem InvalidatingOperationOutOfDate = new BusinessRuleItem(nameof(InvalidatingOperationOutOfDate), "La operación ya no puede anularse: pasó el plazo.");
        /// <summary>
        /// This has the same shape as LinkPointPendigFail. One argument follows the colon, so
        /// "timeout" gives "No se pudieron vincular las compras pendientes: timeout".
        /// </summary>
        public static readonly BusinessRuleItem LinkSalePendigFail = new BusinessRuleItem(nameof(LinkSalePendigFail), "No se pudieron vincular las compras pendientes: {0}");
        /// <summary>
        /// PointsInformedAndSet and PointsNotSet are the opposite cases: points configured and also
        /// supplied, versus points neither configured nor supplied.
        /// </summary>
        public static readonly BusinessRuleItem PointsInformedAndSet = new BusinessRuleItem(nameof(PointsInformedAndSet), "Los puntos están configurados y no deben informarse.");
        public static readonly BusinessRuleItem PointsNotSet = new BusinessRuleItem(nameof(PointsNotSet), "Los puntos no están configurados ni informados.");
        /// <summary>
        /// The message reports operations dated before the form's date.
        /// </summary>
        public static readonly BusinessRuleItem PosOperationPreviousToForm = new BusinessRuleItem(nameof(PosOperationPreviousToForm), "Hay operaciones anteriores a la fecha del formulario.");
        public static readonly BusinessRuleItem SaleNotValid = new BusinessRuleItem(nameof(SaleNotValid), "La compra no es válida.");

        // Exchange options
        public static readonly BusinessRuleItem ExchangeOptionActivated = new BusinessRuleItem(nameof(ExchangeOptionActivated), "La opción de canje ya está activa.");
        /// <summary>
        /// Exchange option states are split three ways. ExchangeOptionActivated covers activating
        /// one already active, this rule covers activating one already deactivated, and the next
        /// covers deactivating one never activated. The Promotion rules below repeat the split.
        /// </summary>
        public static readonly BusinessRuleItem ExchangeOptionCanNotActivate = new BusinessRuleItem(nameof(ExchangeOptionCanNotActivate), "No se puede activar una opción de canje dada de baja.");
        public static readonly BusinessRuleItem ExchangeOptionCanNotDeactivate = new BusinessRuleItem(nameof(ExchangeOptionCanNotDeactivate), "No se puede dar de baja una opción de canje que no fue activada.");
        /// <summary>
        /// Deactivation-note rules exist separately for branch offices, exchange options, products
        /// and promotions, so each message names its entity.
        /// </summary>
        public static readonly BusinessRuleItem ExchangeOptionDeactivateNote = new BusinessRuleItem(nameof(ExchangeOptionDeactivateNote), "Debe indicar el motivo de la baja de la opción de canje.");
        public static readonly BusinessRuleItem ExchangeOptionExpired = new BusinessRuleItem(nameof(ExchangeOptionExpired), "La opción de canje está vencida.");
        public static readonly BusinessRuleItem ExchangeOptionNotExists = new BusinessRuleItem(nameof(ExchangeOptionNotExists), "La opción de canje no existe.");

        // Franchise, group and staff
        public static readonly BusinessRuleItem DuplicateCode = new BusinessRuleItem(nameof(DuplicateCode), "El código ya existe.");
        /// <summary>
        /// DuplicateCode and DuplicateUid name no entity in their messages, so the same code
        /// appears for whatever entity the duplicate belongs to.
        /// </summary>
        public static readonly BusinessRuleItem DuplicateUid = new BusinessRuleItem(nameof(DuplicateUid), "El identificador ya existe.");
        public static readonly BusinessRuleItem FranchiseGroupNotExists = new BusinessRuleItem(nameof(FranchiseGroupNotExists), "La franquicia no existe.");
        public static readonly BusinessRuleItem FranchiseStaffNotExists = new BusinessRuleItem(nameof(FranchiseStaffNotExists), "El personal de la franquicia no existe.");
        /// <summary>
        /// FranchiseStaffPrevious and GroupStaffPrevious both report a person already in a staff
        /// list, one for the franchise and one for the group.
        /// </summary>
        public static readonly BusinessRuleItem FranchiseStaffPrevious = new BusinessRuleItem(nameof(FranchiseStaffPrevious), "La persona ya pertenece al personal de la franquicia.");
        public static readonly BusinessRuleItem GroupStaffNotExists = new BusinessRuleItem(nameof(GroupStaffNotExists), "El personal del grupo no existe.");
        public static readonly BusinessRuleItem GroupStaffPrevious = new BusinessRuleItem(nameof(GroupStaffPrevious), "La persona ya pertenece al personal del grupo.");
        /// <summary>
        /// The message forbids editing the basic data of a person who is also a customer.
        /// </summary>
        public static readonly BusinessRuleItem StaffCustomerModifyNotAllowed = new BusinessRuleItem(nameof(StaffCustomerModifyNotAllowed), "No se pueden modificar los datos básicos de una persona que es cliente.");
        public static readonly BusinessRuleItem UserExists = new BusinessRuleItem(nameof(UserExists), "El usuario ya existe.");

        // Products
        public static readonly BusinessRuleItem ProductDeactivateNote = new BusinessRuleItem(nameof(ProductDeactivateNote), "Debe indicar el motivo de la baja del producto.");
        public static readonly BusinessRuleItem ProductGroupNotExists = new BusinessRuleItem(nameof(ProductGroupNotExists), "El grupo de productos no existe.");
        /// <summary>
        /// A product group that still has products and one that still has subgroups get separate
        /// codes.
        /// </summary>
        public static readonly BusinessRuleItem ProductGroupWithProducts = new BusinessRuleItem(nameof(ProductGroupWithProducts), "El grupo de productos tiene productos.");
        public static readonly BusinessRuleItem ProductGroupWithSubGroups = new BusinessRuleItem(nameof(ProductGroupWithSubGroups), "El grupo de productos tiene subgrupos.");
        public static readonly BusinessRuleItem ProductNotExists = new BusinessRuleItem(nameof(ProductNotExists), "El producto no existe.");

        // Promotions
        public static readonly BusinessRuleItem PromotionActivated = new BusinessRuleItem(nameof(PromotionActivated), "La promoción ya está activa.");
        public static readonly BusinessRuleItem PromotionCanNotActivate = new BusinessRuleItem(nameof(PromotionCanNotActivate), "No se puede activar una promoción dada de baja.");
        public static readonly BusinessRuleItem PromotionCanNotDeactivate = new BusinessRuleItem(nameof(PromotionCanNotDeactivate), "No se puede dar de baja una promoción que no fue activada.");
        public static readonly BusinessRuleItem PromotionDeactivateNote = new BusinessRuleItem(nameof(PromotionDeactivateNote), "Debe indicar el motivo de la baja de la promoción.");
        public static readonly BusinessRuleItem PromotionExpired = new BusinessRuleItem(nameof(PromotionExpired), "La promoción está vencida.");
        /// <summary>
        /// Extending an expired promotion has its own code, distinct from the plain
        /// PromotionExpired above.
        /// </summary>
        public static readonly BusinessRuleItem PromotionExpiredCanNotExtendVigency = new BusinessRuleItem(nameof(PromotionExpiredCanNotExtendVigency), "No se puede extender la vigencia de una promoción vencida.");
        public static readonly BusinessRuleItem PromotionNotExists = new BusinessRuleItem(nameof(PromotionNotExists), "La promoción no existe.");
        /// <summary>
        /// The promotion date rules are split in three: the start date cannot be modified, the
        /// start cannot be before today, and the end cannot be before the start.
        /// </summary>
        public static readonly BusinessRuleItem PromotionSinceDateCanNotBeModified = new BusinessRuleItem(nameof(PromotionSinceDateCanNotBeModified), "No se puede modificar la fecha de inicio de la promoción.");
        public static readonly BusinessRuleItem PromotionSinceDateMinorToday = new BusinessRuleItem(nameof(PromotionSinceDateMinorToday), "La fecha de inicio de la promoción no puede ser anterior a hoy.");
        public static readonly BusinessRuleItem PromotionToDateMinorSinceDate = new BusinessRuleItem(nameof(PromotionToDateMinorSinceDate), "La fecha de fin de la promoción no puede ser anterior a la de inicio.");

        // Regions
        public static readonly BusinessRuleItem RegionExists = new BusinessRuleItem(nameof(RegionExists), "La región ya existe.");
        /// <summary>
        /// "Norte" gives "La región Norte no existe."; with no arguments, the text is "La región no
        /// existe.".
        /// </summary>
        public static readonly BusinessRuleItem RegionNotExists = new BusinessRuleItem(nameof(RegionNotExists), "La región {0} no existe.");

        // Infrastructure
        public static readonly BusinessRuleItem FailedConnectDatabase = new BusinessRuleItem(nameof(FailedConnectDatabase), "No se pudo conectar con la base de datos.");
    }
}
