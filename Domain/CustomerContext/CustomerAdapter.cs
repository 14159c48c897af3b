/*
 * Extension methods that turn customer-related domain entities into service DTOs, mostly by
 * copying fields one to one. Seven of the twelve return null for a null input, while the mailing,
 * out-of-range, notification, recovery-code and AdaptToCustomerAccountRecoveryDto mappers need a
 * non-null argument. Nested data goes through other adapters: Person through AdaptPersonDto, Card
 * through AdaptToCardDto. The pending-affiliate mapper reuses AdaptToCustomerDto for its linked
 * customer.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
    using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
    using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
    using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
    using System.Linq;

    /// <summary>
    /// Internal and static, so these extensions are only usable on the entities from inside this
    /// assembly.
    /// </summary>
    internal static class CustomerAdapter
    {
        public static PointLogDto AdaptToPointLogDto(this CustomerPointsLog pointsLog)
        {
            if (pointsLog == null)
            {
                return null;
            }
            return new PointLogDto()
            {
                Id = pointsLog.Id,
                CustomerId = pointsLog.CustomerId,
                EventTypeCode = pointsLog.EventTypeCode,
                LogDate = pointsLog.LogDate,
                Points = pointsLog.Points,
                Note = pointsLog.Note
            };
        }

        /// <summary>
        /// The only customer mapper that fills Card and VisedAndFiled; the movements and
        /// points-balance mappers leave both out.
        /// </summary>
        public static CustomerDto AdaptToCustomerDto(this Customer customer)
        {
            if (customer == null)
            {
                return null;
            }
            // The active card is preferred, and the fallback below runs only when it is missing.
            var activeCard = customer.ActiveCard;
            if (activeCard == null)
            {
                // Picks the card with the latest Card.ActivatedDate, so cards activated in month 1
                // and month 3 yield the month-3 card. With no cards, FirstOrDefault gives null and
                // the DTO's Card stays null through the ?. below.
                activeCard = customer.Cards.OrderByDescending(c => c.Card.ActivatedDate).FirstOrDefault();
            }
            // Person is mapped without a check of its own. VisedAndFiled is true exactly when
            // ArchivedForm has a value, and the archived form itself is not copied.
            return new CustomerDto()
            {                
                Person = customer.Person.AdaptPersonDto(),
                Id = customer.Id,
                CreatedDate = customer.CreatedDate,
                FormDate = customer.FormDate,
                NonMandatoryData = customer.NonMandatoryData,
                RegisterById = customer.RegisterById,
                UserId = customer.UserId,
                Card = activeCard?.Card.AdaptToCardDto(),
                VisedAndFiled = customer.ArchivedForm.HasValue,
                Points = customer.Points,
                DeactivateDate = customer.DeativatedDate
            };
        }

        /// <summary>
        /// Sets the same thirteen properties as AdaptToCustomerAccountRecoveryDto, but also returns
        /// null for a null input. The entity's CodeArea becomes the DTO's AreaCode.
        /// </summary>
        public static CustomerAccountRecoveryDto AdaptToAccountRecoveryDto(this CustomerAccountRecovery recovery)
        {
            if (recovery == null)
            {
                return null;
            }
            var dto = new CustomerAccountRecoveryDto();
            dto.CreatedDate = recovery.CreatedDate;
            dto.Deactivated = recovery.Deactivated;
            dto.DeactivatedNote = recovery.DeactivatedNote;
            dto.Email = recovery.Email;
            dto.Id = recovery.Id;            
            dto.Managed = recovery.Managed;
            dto.ManagedSince = recovery.ManagedSince;
            dto.Notes = recovery.Notes;
            dto.Phone = recovery.Phone;
            dto.RecoveryCodeId = recovery.RecoveryCodeId;
            dto.UidCode = recovery.UidCode;
            dto.UidSerie = recovery.UidSerie;
            dto.AreaCode = recovery.CodeArea;
            return dto;
        }

        /// <summary>
        /// Copies the fields of AdaptToCustomerDto except Card and VisedAndFiled, so no card is
        /// selected or mapped.
        /// </summary>
        public static CustomerMovementsDto AdaptToCustomerMovementsDto(this Customer entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new CustomerMovementsDto()
            {
                Person = entity.Person.AdaptPersonDto(),
                Id = entity.Id,
                CreatedDate = entity.CreatedDate,
                FormDate = entity.FormDate,
                NonMandatoryData = entity.NonMandatoryData,
                RegisterById = entity.RegisterById,
                UserId = entity.UserId,                
                Points = entity.Points,
                DeactivateDate = entity.DeativatedDate
            };
        }


        /// <summary>
        /// Copies exactly the fields of AdaptToCustomerMovementsDto, only into a different DTO
        /// type.
        /// </summary>
        public static CustomerPointsBalanceDto AdaptToCustomerPointsBalanceDto(this Customer entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new CustomerPointsBalanceDto()
            {
                Person = entity.Person.AdaptPersonDto(),
                Id = entity.Id,
                CreatedDate = entity.CreatedDate,
                FormDate = entity.FormDate,
                NonMandatoryData = entity.NonMandatoryData,
                RegisterById = entity.RegisterById,
                UserId = entity.UserId,
                Points = entity.Points,
                DeactivateDate = entity.DeativatedDate
            };
        }

        /// <summary>
        /// Reads only Id and the Person's name and email, so both the entity and its Person must be
        /// non-null.
        /// </summary>
        public static CustomerForMailingDto AdaptToCustomerForMailingDto(this Customer entity)
        {
            return new CustomerForMailingDto()
            {
                Email = entity.Person.Email,
                FirstName = entity.Person.FirstName,
                LastName = entity.Person.LastName,
                Id = entity.Id
            };
        }

        /// <summary>
        /// Customer is mapped only when CustomerId has a value, through AdaptToCustomerDto, so its
        /// card fallback applies as well. The entity's EMail feeds Email, and CryptoPassword and
        /// the Attributes text are passed on as stored.
        /// </summary>
        public static CustomerPendingAffiliateDto AdaptToCustomerPendingAffiliateDto(this CustomerPendingAffiliate entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new CustomerPendingAffiliateDto()
            {
                Attributes= entity.Attributes,
                ActivatedDate = entity.ActivatedDate,
                AddressApartment = entity.AddressApartment,
                AddressFloor = entity.AddressFloor,
                AddressLocationId = entity.AddressLocationId,
                AddressNeighborhood = entity.AddressNeighborhood,
                AddressStreet = entity.AddressStreet,
                AddressStreetNumber = entity.AddressStreetNumber,
                AddressZipCode= entity.AddressZipCode,
                BirthDate= entity.BirthDate,
                Email= entity.EMail,
                FirstName=entity.FirstName,
                GenderCode=entity.GenderCode,
                LastName= entity.LastName,
                Id= entity.Id,
                UidCode= entity.UidCode,
                UidSerie= entity.UidSerie,
                CryptoPassword= entity.CryptoPassword,
                Customer=entity.CustomerId.HasValue?entity.Customer.AdaptToCustomerDto():null
            };
        }

        /// <summary>
        /// Needs a non-null entity; only LocationId is copied, not the Location navigation.
        /// </summary>
        public static CustomerOutOfRangeDto AdaptToCustomerOutOfRangeDto(this CustomerOutOfRange entity)
        {
            return new CustomerOutOfRangeDto()
            {
                ActivatedDate=entity.ActivatedDate,
                Email=entity.Email,
                FirstName=entity.FirstName,
                LastName=entity.LastName,
                LocationId=entity.LocationId,
                Id=entity.Id
            };
        }

        /// <summary>
        /// UidCodeEncrypted, UidSerieEncrypted and the Customer navigation are not copied into the
        /// DTO.
        /// </summary>
        public static CustomerUnsubscriptionDto AdaptToCustomerUnsubscriptionDto(this CustomerUnsubscription entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new CustomerUnsubscriptionDto()
            {
                Id=entity.Id,
                CustomerId=entity.CustomerId,
                UnsubscriptionDate=entity.UnsubscriptionDate,
                ProcessedDate=entity.ProcessedDate,
                CanceledDate=entity.CanceledDate,
                DeactivateNote = entity.DeactivateNote
            };
        }

        /// <summary>
        /// Needs a non-null entity; the Data string is passed on as stored.
        /// </summary>
        public static CustomerNotificationDto AdaptToCustomerNotificationDto(this CustomerNotification entity)
        {
            return new CustomerNotificationDto()
            {
                Id=entity.Id,
                CustomerId=entity.CustomerId,
                Data=entity.Data,
                NotificationDate=entity.NotificationDate,
                NotificationTypeCode=entity.NotificationTypeCode
            };
        }

        /// <summary>
        /// Needs a non-null entity and copies its fields one to one.
        /// </summary>
        public static CustomerRecoveryCodeDto AdaptToCustomerRecoveryCodeDto(this CustomerRecoveryCode entity)
        {
            return new CustomerRecoveryCodeDto()
            {
                Id = entity.Id,
                CustomerId = entity.CustomerId,
                AppliedDate=entity.AppliedDate,
                BranchOfficeId=entity.BranchOfficeId,
                DeactivatedDate=entity.DeactivatedDate,
                GeneratedDate=entity.GeneratedDate,
                RecoveryCode=entity.RecoveryCode,
                UserCode=entity.UserCode,
                UserName=entity.UserName
            };
        }

        /// <summary>
        /// Has no null check; apart from that it gives the same result as
        /// AdaptToAccountRecoveryDto.
        /// </summary>
        public static CustomerAccountRecoveryDto AdaptToCustomerAccountRecoveryDto(this CustomerAccountRecovery entity)
        {
            return new CustomerAccountRecoveryDto()
            {
                Id=entity.Id,
                CreatedDate=entity.CreatedDate,
                Email=entity.Email,
                UidCode=entity.UidCode,
                UidSerie=entity.UidSerie,
                AreaCode=entity.CodeArea,
                Phone=entity.Phone,
                Notes=entity.Notes,
                Managed=entity.Managed,
                ManagedSince=entity.ManagedSince,
                RecoveryCodeId=entity.RecoveryCodeId,
                Deactivated=entity.Deactivated,
                DeactivatedNote=entity.DeactivatedNote
            };
        }
    }

}
