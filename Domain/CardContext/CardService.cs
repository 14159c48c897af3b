/*
 * Manages loyalty cards and the "pending affiliate" records that tie a card to a customer identity
 * (uid code plus serie) before a customer account exists, along with the gift points held against
 * those records. Every read and write goes through the one IDataContext passed to the constructor.
 * Methods named New*, Update*, Disable* or Invalid* only build or change entities and leave
 * persisting to the caller. Add*, Modify*, Deactivate*, Invalidate* and NewTokenIdentity call
 * context.ApplyChanges themselves. Points stay on the pending record until LinkPendingPoints turns
 * them into customer point log entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.CardContext
{
    /// <summary>
    /// Stateless apart from the data context. Helper services such as CustomerService and
    /// FranchiseService are built on the same context, so their staged changes are flushed by the
    /// same ApplyChanges call.
    /// </summary>
    internal class CardService
    {
        /// <summary>
        /// Shared unit of work: entities fetched, added or modified through any view below are
        /// flushed together when ApplyChanges is called.
        /// </summary>
        private readonly IDataContext context;

        public CardService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The view is requested from the context on every access rather than cached, so it always
        /// matches the context held in the field.
        /// </summary>
        private IDataView<Card, int> ViewCard { get { return context.GetView<Card, int>(); } }
        private IDataView<CardPendingAffiliate, int> ViewCardPendingAffiliate { get { return context.GetView<CardPendingAffiliate, int>(); } }
        private IDataView<CardPendingAffiliatePoints, int> ViewCardPendingAffiliatePoints { get { return context.GetView<CardPendingAffiliatePoints, int>(); } }

        public Card GetCard(int id)
        {
            return ViewCard.Get(id);
        }

        /// <summary>
        /// With onlyActive the lookup also requires the card to be currently valid and not
        /// deactivated (see SpecCardByActive); otherwise any card with that number matches,
        /// whatever its state.
        /// </summary>
        public Card GetCard(string number, bool onlyActive = false)
        {
            return ViewCard.GetFirst(onlyActive ? SpecCardByActive(number) : SpecCardByNumber(number));
        }

        /// <summary>
        /// NewCard rejects duplicate or invalid numbers before anything is staged, so a failed
        /// validation leaves nothing in the view.
        /// </summary>
        public Card AddCard(CardDto cardInfo)
        {
            Card card = NewCard(cardInfo);

            ViewCard.Add(card);
            context.ApplyChanges();

            return card;
        }

        /// <summary>
        /// UpdateGiftPointsInCardPending only locates the active, unlinked pending record for the
        /// uid and throws PendingCustomerNotExists when there is none; this method then marks that
        /// record modified and saves.
        /// </summary>
        public CardPendingAffiliate ModifyGiftPointsInCardPending(CardDto pendingCardInfo)
        {
            CardPendingAffiliate cardPending = UpdateGiftPointsInCardPending(pendingCardInfo);
            ViewCardPendingAffiliate.Modify(cardPending);
            context.ApplyChanges();

            return cardPending;
        }

        /// <summary>
        /// Copies the editable fields onto an existing card without saving; the caller must mark it
        /// modified and call ApplyChanges. A card passed in skips the lookup by cardInfo.Id.
        /// Number, BranchOfficeId and ActivatedDate are never changed here.
        /// </summary>
        public Card UpdateCard(CardDto cardInfo, Card card = null)
        {
            card = card ?? GetCard(cardInfo.Id);

            if (card == null)
                throw BusinessRulesCode.CardNotExists.NewBusinessException();

            card.Holder = cardInfo.Holder;
            card.ValidSince = cardInfo.ValidSince;
            card.ValidTo = cardInfo.ValidTo;
            card.VerifyCode = cardInfo.VerifyCode;
            // A null DeactivatedDate reactivates the card by clearing the date; a value is stored
            // converted to UTC.
            card.DeactivatedDate = cardInfo.DeactivatedDate == null ? null : (DateTimeOffset?)cardInfo.DeactivatedDate.Value.ToUniversalTime();
            card.DeactivateNote = cardInfo.DeactivateNote;
            card.ExchangeActivated = cardInfo.ExchangeActivated;

            return card;
        }

        /// <summary>
        /// Moves every pending record registered under the old uid to the new uid. The records are
        /// ordered by their card's activation date, and the first one in that order is returned, or
        /// null when nothing matched (ApplyChanges still runs in that case).
        /// </summary>
        public CardPendingAffiliate ModifyUidInCardPending(FixPendingCardDto fixPendingCardDto)
        {
            var ordering = new List<IOrderByExpression<CardPendingAffiliate>>
                               {
                                   new OrderByExpression<CardPendingAffiliate, DateTimeOffset>(cp => cp.Card.ActivatedDate)
                               };

            // Page size int.MaxValue fetches every match in one page; ToList materialises them so
            // both loops below work on the same fixed set.
            IList<CardPendingAffiliate> cardPendingAffiliates = ViewCardPendingAffiliate.Query(1, int.MaxValue, ordering.ToArray(), affiliate => affiliate.CustomerUidCode.Equals(fixPendingCardDto.OldUidCode, StringComparison.InvariantCultureIgnoreCase) && affiliate.CustomerUidSerie.Equals(fixPendingCardDto.OldUidSerie, StringComparison.InvariantCultureIgnoreCase)).ToList();

            // Every record is validated before any is changed, so a branch office mismatch on any
            // one of them throws with no record altered.
            foreach (var cardPending in cardPendingAffiliates)
            {
                if (!cardPending.CustomerUidCode.Equals(fixPendingCardDto.OldUidCode, StringComparison.InvariantCultureIgnoreCase) || !cardPending.CustomerUidSerie.Equals(fixPendingCardDto.OldUidSerie, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
                }

                // All matched cards must belong to the caller's branch office; a single foreign
                // card blocks the whole change.
                if (!cardPending.Card.BranchOfficeId.Equals(fixPendingCardDto.BranchOfficeId))
                {
                    throw BusinessRulesCode.EditPendingCardNotBelongToBranchOffice.NewBusinessException();
                }
            }

            foreach (CardPendingAffiliate cardPending in cardPendingAffiliates)
            {
                cardPending.CustomerUidCode = fixPendingCardDto.UidCode;
                cardPending.CustomerUidSerie = fixPendingCardDto.UidSerie;
                // The holder text is rebuilt to show the new uid, e.g. UidCode "A1" and UidSerie
                // "S" give "Pending - A1 : S".
                cardPending.Card.Holder = "Pending - " + fixPendingCardDto.UidCode + " : " + fixPendingCardDto.UidSerie;
                ViewCardPendingAffiliate.Modify(cardPending);
            }

            context.ApplyChanges();

            return cardPendingAffiliates.ToList().FirstOrDefault();
        }

        /// <summary>
        /// Builds a card without adding it to any view. The uniqueness check uses GetCard without
        /// onlyActive, so even a deactivated card blocks reuse of its number. CardValidator runs
        /// only after the duplicate check.
        /// </summary>
        public Card NewCard(CardDto cardInfo)
        {
            var card = GetCard(cardInfo.Number);
            if (card != null)
                throw BusinessRulesCode.CardExists.NewBusinessException();
            if (!CardValidator.ValidateCard(cardInfo.Number))
                throw BusinessRulesCode.InvalidCardNumber.NewBusinessException();

            // ValidSince and ValidTo are cut to their date part, so a time of day on the DTO is
            // dropped; ActivatedDate is always the current UTC time, whatever the DTO holds.
            card = new Card
                {
                    Holder = cardInfo.Holder,
                    Number = cardInfo.Number,
                    ValidSince = cardInfo.ValidSince.Date,
                    ValidTo = cardInfo.ValidTo == null ? null : (DateTime?)cardInfo.ValidTo.Value.Date,
                    VerifyCode = cardInfo.VerifyCode,
                    ActivatedDate = DateTimeOffset.UtcNow,
                    ExchangeActivated = cardInfo.ExchangeActivated,
                    BranchOfficeId = cardInfo.BranchOfficeId
                };

            return card;
        }

        public CardPendingAffiliate GetCardPendingAffiliate(int id)
        {
            return ViewCardPendingAffiliate.Get(id);
        }

        /// <summary>
        /// Matches only a record whose card is not deactivated and that has no CustomerCardId yet,
        /// i.e. still waiting to be linked to a customer card; uid comparison ignores case.
        /// </summary>
        public CardPendingAffiliate GetCardPendingAffiliate(string uidCode, string uidSerie)
        {
            return ViewCardPendingAffiliate.GetFirst(r =>
                r.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                && r.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)
                && !r.Card.DeactivatedDate.HasValue
                && !r.CustomerCardId.HasValue);
        }

        /// <summary>
        /// Same active, unlinked filter as the uid overload, keyed by card number instead.
        /// </summary>
        public CardPendingAffiliate GetCardPendingAffiliate(string cardNumber)
        {
            return ViewCardPendingAffiliate.GetFirst(r =>
                r.Card.Number.Equals(cardNumber, StringComparison.InvariantCultureIgnoreCase)
                && !r.Card.DeactivatedDate.HasValue
                && !r.CustomerCardId.HasValue);
        }

        /// <summary>
        /// Unlike GetCardPendingAffiliate(cardNumber), a deactivated card still matches here; only
        /// records already linked to a customer card are excluded.
        /// </summary>
        public CardPendingAffiliate GetCardPendingAffiliateActivatedOrNot(string cardNumber)
        {
            return ViewCardPendingAffiliate.GetFirst(r =>
                r.Card.Number.Equals(cardNumber, StringComparison.InvariantCultureIgnoreCase)
                && !r.CustomerCardId.HasValue);
        }

        /// <summary>
        /// Requests a single-row page ordered by card activation date, restricted to records not
        /// yet linked to a customer card; null when none match.
        /// </summary>
        public CardPendingAffiliate GetFirstCardPendingAffiliate(string uidCode, string uidSerie)
        {
            var ordering = new List<IOrderByExpression<CardPendingAffiliate>>
                               {
                                   new OrderByExpression<CardPendingAffiliate, DateTimeOffset>(cp => cp.Card.ActivatedDate)
                               };

            var cardsPendingAffiliate = ViewCardPendingAffiliate.Query(1, 1, ordering.ToArray(), affiliate => affiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && affiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) && affiliate.CustomerCardId == null);

            var cardsPendingAffiliateList = cardsPendingAffiliate.ToList();

            return cardsPendingAffiliateList.FirstOrDefault();
        }

        /// <summary>
        /// Up to 1000 matching records are fetched, then re-sorted in memory by TokenDate
        /// descending, so the record with the most recently issued token wins regardless of the
        /// order the query applied. Linked and deactivated records are included.
        /// </summary>
        public CardPendingAffiliate GetPendingCardByNewestSecurityCode(string uidCode, string uidSerie)
        {
            var ordering = new List<IOrderByExpression<CardPendingAffiliate>>
                               {
                                   new OrderByExpression<CardPendingAffiliate, DateTimeOffset>(cp => cp.TokenDate)
                               };

            var cardsPendingAffiliate = ViewCardPendingAffiliate.Query(1, 1000, ordering.ToArray(), affiliate => affiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && affiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)).ToList().OrderByDescending(c => c.TokenDate);

            return cardsPendingAffiliate.FirstOrDefault();
        }

        /// <summary>
        /// Same single-row query as GetFirstCardPendingAffiliate but without the CustomerCardId
        /// filter, so records already linked to a customer still count.
        /// </summary>
        public CardPendingAffiliate GetFirstCard(string uidCode, string uidSerie)
        {
            var ordering = new List<IOrderByExpression<CardPendingAffiliate>>
                               {
                                   new OrderByExpression<CardPendingAffiliate, DateTimeOffset>(cp => cp.Card.ActivatedDate)
                               };

            var cardsPendingAffiliate = ViewCardPendingAffiliate.Query(1, 1, ordering.ToArray(), affiliate => affiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && affiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)).ToList();

            return cardsPendingAffiliate.FirstOrDefault();
        }

        /// <summary>
        /// NewCardPendingAffiliate stages the new record and may also stage the deactivation of an
        /// earlier pending card for the same uid; ApplyChanges saves both together.
        /// </summary>
        public CardPendingAffiliate AddCardPendingAffiliate(string cardNumber, string uidCode, string uidSerie, Guid branchOfficeId)
        {
            CardPendingAffiliate cardPendingAffiliate = NewCardPendingAffiliate(cardNumber, uidCode, uidSerie, branchOfficeId);
            context.ApplyChanges();

            return cardPendingAffiliate;
        }

        public CardPendingAffiliate AddCustomerCardPending(CustomerCardPendingDto pendingCustomerCardInfo)
        {
            CardPendingAffiliate cardPendingAffiliate = NewCustomerCardPending(pendingCustomerCardInfo);
            context.ApplyChanges();

            return cardPendingAffiliate;
        }

        /// <summary>
        /// The points entry is attached to the active pending record found for the DTO's uid; see
        /// NewCardPendingAffiliatePoints for the checks.
        /// </summary>
        public CardPendingAffiliatePoints AddCardPendingAffiliatePoints(CardPendingAffiliatePointsDto cardPendingAffiliatePointsInfo)
        {
            CardPendingAffiliatePoints cardPendingAffiliatePoints = NewCardPendingAffiliatePoints(cardPendingAffiliatePointsInfo);
            context.ApplyChanges();

            return cardPendingAffiliatePoints;
        }

        /// <summary>
        /// Sort fields are matched by name ignoring case; only Concept, InvalidateDate and
        /// ProcessedDate are recognised, any other name is skipped, and orderings are added in the
        /// order given. sortInfo must not be null, though it may be empty.
        /// </summary>
        public IEnumerable<CardPendingAffiliatePoints> QueryCardPendingAffiliatePoints(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo = null)
        {
            try
            {
                var ordering = new List<IOrderByExpression<CardPendingAffiliatePoints>>();

                //Establecemos el ordenamiento
                foreach (var item in sortInfo)
                {
                    if (item.Field.Equals("Concept", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ordering.Add(new OrderByExpression<CardPendingAffiliatePoints, string>(cpap => cpap.Concept, item.Direction));
                    }
                    if (item.Field.Equals("InvalidateDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ordering.Add(new OrderByExpression<CardPendingAffiliatePoints, DateTimeOffset?>(cpap => cpap.InvalidateDate, item.Direction));
                    }
                    if (item.Field.Equals("ProcessedDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ordering.Add(new OrderByExpression<CardPendingAffiliatePoints, DateTimeOffset>(cpap => cpap.ProcessedDate, item.Direction));
                    }
                }

                return ViewCardPendingAffiliatePoints.Query(pageIndex,
                                                                                                                                                                                pageSize,
                                                                                                                                                                                ordering.ToArray(),
                                                                                                                                                                                GetCardPendingAffiliatePointsSpecification(filterInfo));
            }
            catch (System.Data.DataException)
            {
                throw new DistributedServiceException(BusinessRulesCode.FailedConnectDatabase.Message, BusinessRulesCode.FailedConnectDatabase.Code);
            }
        }

        /// <summary>
        /// Stamps InvalidateDate on the points entry and saves; an invalidated entry is then
        /// ignored by LinkPendingPoints.
        /// </summary>
        public CardPendingAffiliatePoints InvalidateCardPendingAffiliatePoints(CardPendingAffiliatePointsDto cardPendingAffiliatePointsInfo)
        {
            CardPendingAffiliatePoints cardPendingAffiliatePoints = InvalidCardPendingAffiliatePoints(cardPendingAffiliatePointsInfo);
            context.ApplyChanges();

            return cardPendingAffiliatePoints;
        }

        /// <summary>
        /// Registers a card number as pending for a uid without saving. The steps run in this
        /// order: refuse a number already held by an active, unlinked pending record; retire the
        /// uid's current pending card; then create the new card and record.
        /// </summary>
        public CardPendingAffiliate NewCardPendingAffiliate(string cardNumber, string uidCode, string uidSerie, Guid branchOfficeId)
        {
            //Validamos que la tarjeta no exista
            CardPendingAffiliate cardPendingAffiliate = GetCardPendingAffiliate(cardNumber);
            if (cardPendingAffiliate != null)
                throw BusinessRulesCode.CardAlreadyAssigned.NewBusinessException();

            // Si ya existia un solicitante de tarjeta, se da de baja esa tajeta, para poder asignarle una nueva tarjeta long formated
            cardPendingAffiliate = GetCardPendingAffiliate(uidCode, uidSerie);
            if (cardPendingAffiliate != null)
            {
                // The earlier card is deactivated rather than removed, so a uid keeps at most one
                // active unlinked pending card through this path.
                cardPendingAffiliate.Card.DeactivateNote = "Nueva tarjeta asignada";
                cardPendingAffiliate.Card.DeactivatedDate = DateTimeOffset.UtcNow;
                ViewCardPendingAffiliate.Modify(cardPendingAffiliate);
            }
            //Creamos el clinete pendiente de aceptacion. 
            cardPendingAffiliate = new CardPendingAffiliate
            {
                Card = NewCard(new CardDto()
                {
                    Number = cardNumber,
                    Holder = string.Format("Pending - {0}: {1}", uidCode, uidSerie),
                    ValidSince = DateTime.UtcNow.Date,
                    BranchOfficeId = branchOfficeId
                }),
                CustomerUidCode = uidCode,
                CustomerUidSerie = uidSerie,
                CryptoTokenIdentity = TokenIdentity.NewCrypto(),
                TokenDate = DateTimeOffset.UtcNow
            };
            // The new Card is reachable only through the Card property; no separate ViewCard.Add
            // is made for it.
            ViewCardPendingAffiliate.Add(cardPendingAffiliate);

            return cardPendingAffiliate;
        }

        /// <summary>
        /// Issues a fresh crypto token for a pending card after four checks: the trimmed number
        /// exists, the card is not deactivated, it still has a pending affiliate (otherwise it
        /// counts as used), and that affiliate's uid matches the given one ignoring case.
        /// branchOfficeId is not consulted.
        /// </summary>
        public CardPendingAffiliate NewTokenIdentity(string cardNumber, string uidCode, string uidSerie, Guid branchOfficeId)
        {
            Card card = GetCard(cardNumber.Trim());
            if (card == null)
            {
                throw BusinessRulesCode.CardNotExists.NewBusinessException();
            }
            if (card.DeactivatedDate != null)
            {
                throw BusinessRulesCode.DeactivatedCard.NewBusinessException();
            }
            if (card.CardPendingAffiliate == null)
            {
                throw BusinessRulesCode.UsedCard.NewBusinessException();
            }
            if (!card.CardPendingAffiliate.CustomerUidCode.Equals(uidCode, StringComparison.CurrentCultureIgnoreCase) || !card.CardPendingAffiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.CurrentCultureIgnoreCase))
            {
                throw BusinessRulesCode.UidAndCardNumberNotCompatible.NewBusinessException();
            }
            CardPendingAffiliate cardPendingAffiliate = card.CardPendingAffiliate;
            // Replacing the token and resetting TokenDate makes this record the newest for
            // GetPendingCardByNewestSecurityCode.
            cardPendingAffiliate.CryptoTokenIdentity = TokenIdentity.NewCrypto();
            cardPendingAffiliate.TokenDate = DateTimeOffset.UtcNow;
            ViewCardPendingAffiliate.Modify(cardPendingAffiliate);
            context.ApplyChanges();

            return cardPendingAffiliate;
        }

        /// <summary>
        /// Tries the id first, then the number, and only when both miss builds a new card. The new
        /// card is not added to the view, and NewCard's checks can still throw.
        /// </summary>
        public Card GetOrNewCard(CardDto cardInfo)
        {
            return GetCard(cardInfo.Id) ?? GetCard(cardInfo.Number) ?? NewCard(cardInfo);
        }

        /// <summary>
        /// Returns null when the uid has no pending record; otherwise the activation date of the
        /// card picked by GetFirstCard's ordering.
        /// </summary>
        public DateTimeOffset? GetActivatedDateCard(string uidCode, string uidSerie)
        {
            CardPendingAffiliate cardPendingAffiliate = GetFirstCard(uidCode, uidSerie);

            return cardPendingAffiliate == null ? default(DateTimeOffset?) : cardPendingAffiliate.Card.ActivatedDate;
        }

        public Card GetFirstActivatedCard(string uidCode, string uidSerie)
        {
            CardPendingAffiliate cardPendingAffiliate = GetFirstCard(uidCode, uidSerie);

            return cardPendingAffiliate == null ? null : cardPendingAffiliate.Card;
        }
        
        /// <summary>
        /// DisableCustomerPendingCard always sets DeactivatedDate before returning, so a call that
        /// does not throw returns true.
        /// </summary>
        public bool DeactivateCustomerPendingCard(CardDto cardInfo)
        {
            Card card = DisableCustomerPendingCard(cardInfo);
            ViewCard.Modify(card);
            context.ApplyChanges();

            return card.DeactivatedDate.HasValue;
        }

        /// <summary>
        /// Checks, without saving: an active, unlinked pending record exists for the number, its
        /// branch office's franchise group matches the caller's, and the uid matches ignoring case.
        /// Only the card is changed, with the caller's note and the current UTC time.
        /// </summary>
        public Card DisableCustomerPendingCard(CardDto cardInfo)
        {
            CardPendingAffiliate cardPendingAffiliate = GetCardPendingAffiliate(cardInfo.Number);
            if (cardPendingAffiliate == null)
                throw BusinessRulesCode.DeactivateCardNotExists.NewBusinessException();

            if (cardPendingAffiliate.Card.BranchOffice.FranchiseGroupId != cardInfo.FranchiseGroupId)
            {
                throw BusinessRulesCode.DeactivateCardNotBelongToBranchOffice.NewBusinessException();
            }
            if (!cardInfo.UidCode.Equals(cardPendingAffiliate.CustomerUidCode, StringComparison.InvariantCultureIgnoreCase) || !cardInfo.UidSerie.Equals(cardPendingAffiliate.CustomerUidSerie, StringComparison.InvariantCultureIgnoreCase))
            {
                throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
            }

            cardPendingAffiliate.Card.DeactivateNote = cardInfo.DeactivateNote;
            cardPendingAffiliate.Card.DeactivatedDate = DateTimeOffset.UtcNow;

            return cardPendingAffiliate.Card;
        }

        /// <summary>
        /// Stamps the exchange activation time without saving; a null card throws CardNotExists.
        /// </summary>
        public Card ActivateCardForExchange(Card card)
        {
            if (card == null)
            {
                throw BusinessRulesCode.CardNotExists.NewBusinessException();
            }
            card.ExchangeActivated = DateTimeOffset.UtcNow;

            return card;
        }

        /// <summary>
        /// The customer is looked up through a CustomerService sharing this context, so the stamp
        /// on its active card is saved by the ApplyChanges below. The card number must equal the
        /// customer's active card number, ignoring case.
        /// </summary>
        public bool ActivateCardForExchange(string cardNumber, string uidCode, string uidSerie)
        {
            var customerSvc = new CustomerService(context);
            Customer customer = customerSvc.GetCustomer(uidCode, uidSerie);
            if (customer == null)
                throw BusinessRulesCode.CustomerNotExists.NewBusinessException();

            if (!customer.ActiveCard.Card.Number.Equals(cardNumber, StringComparison.CurrentCultureIgnoreCase))
                throw BusinessRulesCode.CustomerCardNumberDiffersFirstActivatedCard.NewBusinessException();

            ActivateCardForExchange(customer.ActiveCard.Card);
            context.ApplyChanges();

            // ExchangeActivated was just set, so this returns true once the save succeeds.
            return customer.ActiveCard.Card.ExchangeActivated.HasValue;
        }

        /// <summary>
        /// Turns each pending points entry for the customer's uid that is neither linked nor
        /// invalidated into a customer points log entry created by customerSvc. Nothing is saved
        /// here; the caller must call ApplyChanges. Any failure, including one from customerSvc, is
        /// rethrown as LinkPointPendigFail with the original message.
        /// </summary>
        public void LinkPendingPoints(Customer customer, CustomerService customerSvc)
        {
            try
            {
                IQueryable<CardPendingAffiliatePoints> query = ViewCardPendingAffiliatePoints.Query(p =>
                    !p.CustomerPointsLogId.HasValue
                    && !p.InvalidateDate.HasValue
                    && p.CardPendingAffiliate.CustomerUidCode.Equals(customer.Person.UidCode, StringComparison.InvariantCultureIgnoreCase)
                    && p.CardPendingAffiliate.CustomerUidSerie.Equals(customer.Person.UidSerie, StringComparison.InvariantCultureIgnoreCase));

                foreach (CardPendingAffiliatePoints cardPendingAffiliatePoint in query)
                {
                    // Looks up the event type whose Code equals the entry's Concept; when none
                    // matches, the GiftToCustomer code is passed in place of an event name.
                    CodeItem code = CodeConst.EventType.Values().FirstOrDefault(c => c.Code.Equals(cardPendingAffiliatePoint.Concept));
                    // Setting CustomerPointsLog links the entry, so a later run of the query above
                    // no longer picks it up.
                    cardPendingAffiliatePoint.CustomerPointsLog = customerSvc.NewCustomerPoints(customer.Id,
                        cardPendingAffiliatePoint.Concept,
                        (code != null ? code.Name : CodeConst.EventType.GiftToCustomer.Code),
                        cardPendingAffiliatePoint.Points,
                        cardPendingAffiliatePoint.ProcessedDate);
                    ViewCardPendingAffiliatePoints.Modify(cardPendingAffiliatePoint);
                }
            }
            catch (Exception e)
            {
                throw BusinessRulesCode.LinkPointPendigFail.NewBusinessException(e.Message);
            }
        }

        /// <summary>
        /// Only locates the active, unlinked pending record for the DTO's uid, throwing when none
        /// exists; it changes no fields.
        /// </summary>
        internal CardPendingAffiliate UpdateGiftPointsInCardPending(CardDto pendingCardInfo)
        {
            CardPendingAffiliate cardPendingAffiliate = GetCardPendingAffiliate(pendingCardInfo.UidCode, pendingCardInfo.UidSerie);
            if (cardPendingAffiliate == null)
                throw BusinessRulesCode.PendingCustomerNotExists.NewBusinessException();

            return cardPendingAffiliate;
        }

        /// <summary>
        /// Case-insensitive match on the number alone, ignoring validity dates and deactivation.
        /// </summary>
        private static Specification<Card> SpecCardByNumber(string number)
        {
            return new DirectSpecification<Card>(r =>
                r.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// A card counts as active on the current UTC date D when it was activated before the start
        /// of D+1, its ValidSince is on or before D, its ValidTo is null or on or after D, and it
        /// is not deactivated. For example, a card valid from D+1 is not yet active, and one whose
        /// ValidTo is D is still active for all of D.
        /// </summary>
        private static Specification<Card> SpecCardByActive(string number)
        {
            var now = DateTime.UtcNow.Date;
            return new DirectSpecification<Card>(r =>
                r.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase) &&
                r.ActivatedDate < now.AddDays(1) &&
                r.ValidSince <= now &&
                ((r.ValidTo) == null || (r.ValidTo >= now)) &&
                r.DeactivatedDate == null
            );
        }

        /// <summary>
        /// Same flow as NewCardPendingAffiliate, but the branch office must exist first and the
        /// record also keeps email and names. The card is created already activated for exchange.
        /// Nothing is saved here.
        /// </summary>
        private CardPendingAffiliate NewCustomerCardPending(CustomerCardPendingDto pendingCardCustomerInfo)
        {
            var franchiseSvc = new FranchiseService(context);
            var branchOffice = franchiseSvc.GetBranchOffice(pendingCardCustomerInfo.BranchOfficeId);
            if (branchOffice == null)
                throw BusinessRulesCode.SpecialBranchOfficeNotExists.NewBusinessException();

            //Validamos que la tarjeta no exista
            CardPendingAffiliate cardPendingAffiliate = GetCardPendingAffiliate(pendingCardCustomerInfo.CardNumber);
            if (cardPendingAffiliate != null)
                throw BusinessRulesCode.CardAlreadyAssigned.NewBusinessException();

            // Si ya existia un solicitante de tarjeta, se da de baja esa tajeta, para poder asignarle una nueva tarjeta long formated
            cardPendingAffiliate = GetCardPendingAffiliate(pendingCardCustomerInfo.UidCode, pendingCardCustomerInfo.UidSerie);
            if (cardPendingAffiliate != null)
            {
                cardPendingAffiliate.Card.DeactivateNote = "Nueva tarjeta asignada";
                cardPendingAffiliate.Card.DeactivatedDate = DateTimeOffset.UtcNow;
                ViewCardPendingAffiliate.Modify(cardPendingAffiliate);
            }
            //Creamos el clinete pendiente de aceptacion. 
            cardPendingAffiliate = new CardPendingAffiliate
            {
                Card = NewCard(new CardDto()
                {
                    Number = pendingCardCustomerInfo.CardNumber,
                    Holder = string.Format("Pending - {0}: {1}", pendingCardCustomerInfo.UidCode, pendingCardCustomerInfo.UidSerie),
                    ValidSince = DateTime.UtcNow.Date,
                    BranchOfficeId = pendingCardCustomerInfo.BranchOfficeId,
                    ExchangeActivated = DateTimeOffset.UtcNow
                }),
                CustomerUidCode = pendingCardCustomerInfo.UidCode,
                CustomerUidSerie = pendingCardCustomerInfo.UidSerie,
                CryptoTokenIdentity = TokenIdentity.NewCrypto(),
                TokenDate = DateTimeOffset.UtcNow,
                Email = pendingCardCustomerInfo.Email,
                FirstName = pendingCardCustomerInfo.FirstName,
                LastName = pendingCardCustomerInfo.LastName

            };
            ViewCardPendingAffiliate.Add(cardPendingAffiliate);

            return cardPendingAffiliate;
        }

        /// <summary>
        /// The points go to the uid's active, unlinked pending record. A blank Concept or a zero
        /// Points value is refused; any non-zero value, negative included, is accepted.
        /// ProcessedDate is set to the current UTC time rather than taken from the DTO.
        /// </summary>
        private CardPendingAffiliatePoints NewCardPendingAffiliatePoints(CardPendingAffiliatePointsDto cardPendingAffiliatePointsInfo)
        {
            CardPendingAffiliate cardPendingAffiliate = GetCardPendingAffiliate(cardPendingAffiliatePointsInfo.UidCode, cardPendingAffiliatePointsInfo.UidSerie);
            if (cardPendingAffiliate == null)
                throw BusinessRulesCode.PendingCustomerNotExists.NewBusinessException();

            // GetCardPendingAffiliate already excludes deactivated cards, so this check repeats
            // that condition on the record it returns.
            if (cardPendingAffiliate.Card.DeactivatedDate != null)
            {
                throw BusinessRulesCode.DeactivatedCard.NewBusinessException();
            }
            if (string.IsNullOrWhiteSpace(cardPendingAffiliatePointsInfo.Concept))
            {
                throw BusinessRulesCode.CodePointsNotExists.NewBusinessException();
            }
            if (cardPendingAffiliatePointsInfo.Points == 0)
            {
                throw BusinessRulesCode.NoPointsAsgned.NewBusinessException();
            }
            
            CardPendingAffiliatePoints cardPendingAffiliatePoints = new CardPendingAffiliatePoints
            {
                CardPendingAffiliateId = cardPendingAffiliate.Id,
                Concept = cardPendingAffiliatePointsInfo.Concept,
                ProcessedDate = DateTimeOffset.UtcNow,
                Points = cardPendingAffiliatePointsInfo.Points
            };

            ViewCardPendingAffiliatePoints.Add(cardPendingAffiliatePoints);

            return cardPendingAffiliatePoints;
        }

        /// <summary>
        /// Looks up the entry by the DTO's Id and refuses one already invalidated, so the first
        /// InvalidateDate is never overwritten.
        /// </summary>
        private CardPendingAffiliatePoints InvalidCardPendingAffiliatePoints(CardPendingAffiliatePointsDto cardPendingAffiliatePointsInfo)
        {
            //Obtenemos el punto
            var cardPendingAffiliatePoint = ViewCardPendingAffiliatePoints.Get(cardPendingAffiliatePointsInfo.Id);
            if (cardPendingAffiliatePoint == null)
            {
                throw BusinessRulesCode.PendingPointsNotExists.NewBusinessException();
            }
            if (cardPendingAffiliatePoint.InvalidateDate.HasValue)
            {
                throw BusinessRulesCode.InvalidatedPendingPointsAllReady.NewBusinessException();
            }

            //Establecemos la fecha de invalidacion.
            cardPendingAffiliatePoint.InvalidateDate = DateTimeOffset.UtcNow;

            ViewCardPendingAffiliatePoints.Modify(cardPendingAffiliatePoint);

            return cardPendingAffiliatePoint;
        }

        /// <summary>
        /// Starts from a specification that matches everything, so a null filterInfo returns all
        /// entries. Spec names are compared ignoring case and they are mutually exclusive, so at
        /// most one extra condition is added; an unknown Spec adds none.
        /// </summary>
        private Specification<CardPendingAffiliatePoints> GetCardPendingAffiliatePointsSpecification(FilterInfo filterInfo = null)
        {
            Specification<CardPendingAffiliatePoints> filter = new TrueSpecification<CardPendingAffiliatePoints>();
            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("Concept", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter &= SpecCardPendingAffiliatePointsByConcept(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("CardNumber", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter &= SpecCardPendingAffiliatePointsByCardNumber(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The Uid filter expects "code,serie" and splits on the first comma only, so
                    // "A1,S,X" gives code "A1" and serie "S,X"; the value must contain a comma for
                    // uid[1] to exist.
                    String[] uid = filterInfo.Value.Split(new[] { ',' }, 2);
                    filter &= SpecCardPendingAffiliatePointsByUid(uid[0], uid[1]);
                }
            }
            return filter;
        }

        /// <summary>
        /// Plain Equals with no comparison option, unlike the case-insensitive uid lookups
        /// elsewhere in this class.
        /// </summary>
        private Specification<CardPendingAffiliatePoints> SpecCardPendingAffiliatePointsByUid(string uidCode, string uidSerie)
        {
            return new DirectSpecification<CardPendingAffiliatePoints>(cpap =>
                cpap.CardPendingAffiliate.CustomerUidCode.Equals(uidCode) &&
                cpap.CardPendingAffiliate.CustomerUidSerie.Equals(uidSerie));
        }

        /// <summary>
        /// The filter value is trimmed before comparison; the stored card number is compared as it
        /// is.
        /// </summary>
        private Specification<CardPendingAffiliatePoints> SpecCardPendingAffiliatePointsByCardNumber(string value)
        {
            return new DirectSpecification<CardPendingAffiliatePoints>(cpap =>
                cpap.CardPendingAffiliate.Card.Number.Equals(value.Trim()));
        }

        /// <summary>
        /// Both sides are lower-cased, so "Gift" and "GIFT" select the same entries.
        /// </summary>
        private Specification<CardPendingAffiliatePoints> SpecCardPendingAffiliatePointsByConcept(string value)
        {
            return new DirectSpecification<CardPendingAffiliatePoints>(cpap =>
                cpap.Concept.ToLower().Equals(value.ToLower()));
        }
    }
}
