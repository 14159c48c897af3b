/*
 * Extension methods that turn card entities and pending-affiliate records into DTOs for the
 * service layer. Each method returns null on null input, copies the card's own fields, and follows
 * navigation properties to branch office, franchise group and customer data. When a
 * pending-affiliate record is present, customer identity comes from it, and its stored token is
 * passed through TokenIdentity.Decode to fill a security or web code. The methods read navigation
 * properties directly, so related entities must already be loaded before calling them. Results
 * differ by target DTO in which ids and codes are filled.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.CardContext
{
    /// <summary>
    /// With no access modifier the class is internal, so these extensions are only usable inside
    /// this assembly.
    /// </summary>
    static class CardAdapter
    {
        /// <summary>
        /// Branch office and franchise group code and name come out null when BranchOffice is not
        /// loaded; FranchiseGroupId becomes a null Guid? in that case instead of an empty Guid.
        /// </summary>
        public static CardDto AdaptToCardDto(this Card entity)
        {
            if (entity == null) return null;

            CardDto dto = new CardDto
            {
                Id = entity.Id,
                Number = entity.Number,
                ActivatedDate = entity.ActivatedDate,
                BranchOfficeId = entity.BranchOfficeId,
                BranchOfficeCode = entity.BranchOffice == null ? null : entity.BranchOffice.Code,
                BranchOfficeName = entity.BranchOffice == null ? null : entity.BranchOffice.Name,
                FranchiseGroupId = entity.BranchOffice == null ? (Guid?)null : entity.BranchOffice.FranchiseGroupId,
                FranchiseGroupCode = entity.BranchOffice == null ? null : entity.BranchOffice.FranchiseGroup.Code,
                FranchiseGroupName = entity.BranchOffice == null ? null : entity.BranchOffice.FranchiseGroup.Name,
                DeactivateNote = entity.DeactivateNote,
                DeactivatedDate = entity.DeactivatedDate == null ? null : entity.DeactivatedDate,
                Holder = entity.Holder,
                ValidSince = entity.ValidSince,
                ValidTo = entity.ValidTo,
                VerifyCode = entity.VerifyCode,
                ExchangeActivated = entity.ExchangeActivated
            };

            // Only a card with a pending-affiliate record gets a security code, uid and name
            // fields; otherwise those DTO properties keep their defaults.
            if (entity.CardPendingAffiliate != null)
            {
                dto.SecurityCode = TokenIdentity.Decode(entity.CardPendingAffiliate.CryptoTokenIdentity);
                dto.UidCode = entity.CardPendingAffiliate.CustomerUidCode;
                dto.UidSerie = entity.CardPendingAffiliate.CustomerUidSerie;
                dto.Email = entity.CardPendingAffiliate.Email;
                dto.FirstName = entity.CardPendingAffiliate.FirstName;
                dto.LastName = entity.CardPendingAffiliate.LastName;
            }

            return dto;
        }

        /// <summary>
        /// Builds the DTO from the pending record's side and returns null when the record has no
        /// card. Unlike the Card overload, it copies no branch office code or name and no
        /// SecurityCode. FranchiseGroupId is read through Card.BranchOffice, so that navigation
        /// must be loaded.
        /// </summary>
        public static CardDto AdaptToCardDto(this CardPendingAffiliate entity)
        {
            if (entity == null || entity.Card == null) return null;

            return new CardDto
            {
                ActivatedDate = entity.Card.ActivatedDate,
                BranchOfficeId = entity.Card.BranchOfficeId,
                Id = entity.Card.Id,
                DeactivatedDate = entity.Card.DeactivatedDate,
                DeactivateNote = entity.Card.DeactivateNote,
                Holder = entity.Card.Holder,
                Number = entity.Card.Number,
                ValidSince = entity.Card.ValidSince,
                ValidTo = entity.Card.ValidTo,
                VerifyCode = entity.Card.VerifyCode,
                ExchangeActivated = entity.Card.ExchangeActivated,
                FranchiseGroupId = entity.Card.BranchOffice.FranchiseGroupId,
                UidCode = entity.CustomerUidCode,
                UidSerie = entity.CustomerUidSerie,
                Email = entity.Email,
                FirstName = entity.FirstName,
                LastName = entity.LastName,
            };
        }

        /// <summary>
        /// Id here is the pending record's own Id, not the card's. SecurityCode is taken through
        /// entity.Card.CardPendingAffiliate, the card's back-reference, and is null when that
        /// reference is not loaded.
        /// </summary>
        public static FixPendingCardDto AdaptToFixPendingCardDto(this CardPendingAffiliate entity)
        {
            if (entity == null) return null;

            return new FixPendingCardDto
            {
                Id = entity.Id,
                Number = entity.Card.Number,
                ActivatedDate = entity.Card.ActivatedDate,
                BranchOfficeId = entity.Card.BranchOfficeId,
                BranchOfficeCode = entity.Card.BranchOffice == null ? null : entity.Card.BranchOffice.Code,
                DeactivateNote = entity.Card.DeactivateNote,
                DeactivatedDate = entity.Card.DeactivatedDate,
                Holder = entity.Card.Holder,
                ValidSince = entity.Card.ValidSince,
                ValidTo = entity.Card.ValidTo,
                VerifyCode = entity.Card.VerifyCode,
                ExchangeActivated = entity.Card.ExchangeActivated,
                // Afiliado
                SecurityCode = entity.Card.CardPendingAffiliate == null ? null : TokenIdentity.Decode(entity.Card.CardPendingAffiliate.CryptoTokenIdentity),
                UidCode = entity.CustomerUidCode,
                UidSerie = entity.CustomerUidSerie                    
            };
        }

        /// <summary>
        /// Branch office and its franchise group are read with no null check, so both must be
        /// loaded. ExchangeActivated turns from a date into a flag: a card with ExchangeActivated
        /// set to any date yields true, a null date yields false.
        /// </summary>
        public static CardInfoDto AdaptToCardInfoDto(this Card entity)
        {
            if (entity == null) return null;

            // UidCode and UidSerie take the pending record first, then the linked customer's
            // Person, else null; a card with both a pending record and a CustomerCard reports the
            // pending record's values.
            var dto = new CardInfoDto
            {
                CardNumber = entity.Number,
                CardActivateDate = entity.ActivatedDate,
                CardDeactivateDate = entity.DeactivatedDate == null ? null : entity.DeactivatedDate,
                BranchOfficeId = entity.BranchOfficeId,
                BranchOfficeName = entity.BranchOffice.Name,
                BranchOfficeCode = entity.BranchOffice.Code,
                BranchOfficeCreatedDate = entity.BranchOffice.CreatedDate,
                FranchiseGroupId = entity.BranchOffice.FranchiseGroupId,
                FranchiseGroupName = entity.BranchOffice.FranchiseGroup.Name,
                FranchiseGroupCode = entity.BranchOffice.FranchiseGroup.Code,
                UidCode = entity.CardPendingAffiliate != null ? entity.CardPendingAffiliate.CustomerUidCode : entity.CustomerCard == null ? null : entity.CustomerCard.Customer.Person.UidCode,
                UidSerie = entity.CardPendingAffiliate != null ? entity.CardPendingAffiliate.CustomerUidSerie : entity.CustomerCard == null ? null : entity.CustomerCard.Customer.Person.UidSerie,
                ExchangeActivated = entity.ExchangeActivated != null ? true : false
            };

            // Without a CustomerCard only the three date fields are set to null explicitly; the
            // other customer fields keep their defaults.
            if (entity.CustomerCard == null)
            {
                dto.CustomerActivateDate = null;
                dto.CustomerDeactivateDate = null;
                dto.CustomerFormDate = null;
            }
            else
            {
                // This branch needs CustomerCard.Customer and its Person loaded, since every field
                // is read through them.
                dto.CustomerActivateDate = entity.CustomerCard.Customer.CreatedDate;
                dto.CustomerBirthDate = entity.CustomerCard.Customer.Person.BirthDate;
                dto.CustomerDeactivateDate = entity.CustomerCard.Customer.DeativatedDate;
                dto.CustomerEmail = entity.CustomerCard.Customer.Person.Email;
                dto.CustomerFirstName = entity.CustomerCard.Customer.Person.FirstName;
                dto.CustomerLastName = entity.CustomerCard.Customer.Person.LastName;
                dto.CustomerGenderCode = entity.CustomerCard.Customer.Person.GenderCode;
                dto.CustomerFormDate = (DateTimeOffset)entity.CustomerCard.Customer.FormDate;
            }

            return dto;
        }

        /// <summary>
        /// Id is the pending record's Id and WebCode is its own decoded token, while card number
        /// and branch office come through the Card navigation.
        /// </summary>
        public static CustomerCardPendingDto AdaptToCustomerCardPendingDto(this CardPendingAffiliate entity)
        {
            if (entity == null) return null;

            return new CustomerCardPendingDto
            {
                CardNumber = entity.Card.Number,
                Email = entity.Email,
                FirstName = entity.FirstName,
                Id = entity.Id,
                LastName = entity.LastName,
                BranchOfficeId = entity.Card.BranchOfficeId,
                UidCode = entity.CustomerUidCode,
                UidSerie = entity.CustomerUidSerie,
                WebCode = TokenIdentity.Decode(entity.CryptoTokenIdentity)
            };
        }

        /// <summary>
        /// CardPendingAffiliateId is copied directly, but UidCode and UidSerie are read through the
        /// CardPendingAffiliate navigation, so it must be loaded.
        /// </summary>
        public static CardPendingAffiliatePointsDto AdaptToCardPendingAffiliatePointsDto(this CardPendingAffiliatePoints entity)
        {
            if (entity == null) return null;

            return new CardPendingAffiliatePointsDto
            {
                Id = entity.Id,
                UidCode = entity.CardPendingAffiliate.CustomerUidCode,
                UidSerie = entity.CardPendingAffiliate.CustomerUidSerie,
                CardPendingAffiliateId = entity.CardPendingAffiliateId,
                Concept = entity.Concept,
                CustomerPointsLogId = entity.CustomerPointsLogId,
                InvalidateDate = entity.InvalidateDate,
                Points = entity.Points,
                ProcessedDate = entity.ProcessedDate
            };
        }
    }
}
