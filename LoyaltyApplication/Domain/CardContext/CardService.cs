/*
 * Domain operations on Card entities over a shared IDataContext, with cards found by id or by a
 * case-insensitive number match. NewCard checks that the number is unused and passes CardValidator
 * before building an entity, but does not add it. AddCard adds and applies changes, GetOrNewCard
 * returns an existing card or an unsaved new one, and UpdateCard copies editable fields onto a
 * card without applying changes.
 */
using System;
using System.Linq;
using VallaLio.Seed.Adapter;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Solution.LoyaltyApplication.Infrastructure;
using VallaLio.Solution.LoyaltyApplication.Service.BaseDto;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CardContext
{
    internal class CardService
    {
        private readonly IDataContext context;
        
        public CardService(IDataContext context)
        {
            this.context = context;
        }

        private IDataView<Card, Int32> ViewCard
        {
            get { return context.GetView<Card, Int32>(); }
        }

        public Card GetCard(int id)
        {
            return ViewCard.Get(id);
        }

        public Card GetCard(string number)
        {
            // Returns the first card whose number matches ignoring case, or null; NewCard and
            // GetOrNewCard rely on null meaning the number is unused.
            return ViewCard.Query(SpecCardByNumber(number)).FirstOrDefault();
        }

        public Card AddCard(CardDto cardInfo)
        {
            Card card = NewCard(cardInfo);
            ViewCard.Add(card);
            context.ApplyChanges();
            return card;
        }

        /// <summary>
        /// Passing an already loaded card skips the lookup by cardInfo.Id; if neither gives a card,
        /// CardNotExists is thrown.
        /// </summary>
        public Card UpdateCard(CardDto cardInfo, Card card = null)
        {
            card = card ?? GetCard(cardInfo.Id);
            if (card == null)
                throw new BusinessRulesException(BusinessRulesCode.CardNotExists.Message, BusinessRulesCode.CardNotExists.Code);

            var adapter = TypeAdapterFactory.CreateTypeAdapter();
            // Only the fields in this anonymous object are offered to the adapter; Number and
            // ActivatedDate are not listed, and dates are passed as given rather than cut to the
            // day as in NewCard.
            adapter.Adapt<Card>(new
                                 {
                                     Holder = cardInfo.Holder,
                                     ValidSince = cardInfo.ValidSince,
                                     ValidTo = cardInfo.ValidTo,
                                     VerifyCode = cardInfo.VerifyCode,
                                     DeactivatedDate = cardInfo.DeactivatedDate,
                                     DeactivateNote = cardInfo.DeactivateNote,
                                 }, card);
            return card;
        }

        public Card NewCard(CardDto cardInfo)
        {
            // The duplicate check runs first, so an existing number raises CardExists even if it
            // would also fail CardValidator.
            Card card = GetCard(cardInfo.Number);
            if (card != null)
                throw BusinessRulesCode.CardExists.NewBusinessException();

            if (!CardValidator.ValidateCard(cardInfo.Number))
                throw BusinessRulesCode.InvalidCardNumber.NewBusinessException();

            
            // ValidSince and ValidTo keep only their date part, and ActivatedDate is stamped with
            // the current local time and offset.
            return new Card
            {
                Holder = cardInfo.Holder,
                Number = cardInfo.Number,
                ValidSince = cardInfo.ValidSince.Date,
                ValidTo = (cardInfo.ValidTo == null)? (DateTime?)null : cardInfo.ValidTo.Value.Date,
                VerifyCode = cardInfo.VerifyCode,
                ActivatedDate = DateTimeOffset.Now
            };
        }

        public Card GetOrNewCard(CardDto cardInfo)
        {
            // The number is tried only when no card has that id; a newly built card is returned
            // without being added to the view.
            Card card = GetCard(cardInfo.Id) ?? GetCard(cardInfo.Number);
            if (card == null)
                card = NewCard(cardInfo);

            return card;
        }

        private static Specification<Card> SpecCardByNumber(string number)
        {
            return new DirectSpecification<Card>(r => r.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
