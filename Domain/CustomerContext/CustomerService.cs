/*
 * Manages loyalty customers over one shared IDataContext: registering a customer with their person
 * record, first card, login user and opening points entries, editing them, assigning cards,
 * recording points, and building paged customer queries and movement statements. Writes go through
 * data views taken from the context. AddCustomer, AddCustomerPoints, ModifyCustomer and
 * AddCustomerCard call ApplyChanges to save them. The New*, Update* and ModifyCustomerPromotion
 * methods only stage changes so a caller can combine them in one save. After each of those saves,
 * LinkSalePendings hands the customer to SaleService and CardService to attach pending sales and
 * points. Read queries are Specification objects combined with & and | from caller-supplied filter
 * names.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using VallaLio.Seed.CodeTable;
    using VallaLio.Seed.NLayer.Data;
    using VallaLio.Seed.NLayer.Data.Ordering;
    using VallaLio.Seed.NLayer.ExceptionHandling;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.NLayer.Domain.Specification;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VallaLio.Solution.SmartLoyalty.Code;
    using VallaLio.Seed.Cryptography;
    using VallaLio.Seed.Adapter;
    using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
    using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;
    using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
    using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
    using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
    using VallaLio.Business.Membership.Service.UserManagement;
    using VallaLio.Business.Membership.Service.BaseDto;
    using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
    using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
    using VallaLio.Solution.SmartLoyalty.Domain.CardContext;

    internal class CustomerService
    {
        /// <summary>
        /// The only state of the service. Every helper service created below (PersonService,
        /// CardService, SaleService, StaffService, FranchiseService) receives this same context, so
        /// their staged changes go out in the same ApplyChanges call.
        /// </summary>
        private readonly IDataContext context;

        internal CustomerService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each access asks the context for the view again instead of caching it; the other view
        /// properties follow the same pattern for their own entity and key types.
        /// </summary>
        private IDataView<Customer, Guid> ViewCustomer
        {
            get
            {
                return this.context.GetView<Customer, Guid>();
            }
        }

        private IDataView<CustomerCard, int> ViewCustomerCard
        {
            get
            {
                return this.context.GetView<CustomerCard, int>();
            }
        }

        private IDataView<CustomerPointsLog, int> ViewCustomerPointsLog
        {
            get
            {
                return this.context.GetView<CustomerPointsLog, int>();
            }
        }

        private IDataView<CustomerPromotion, int> ViewCustomerPromotion
        {
            get
            {
                return this.context.GetView<CustomerPromotion, int>();
            }
        }

        private IDataView<CustomerChance, int> ViewCustomerChance
        {
            get
            {
                return this.context.GetView<CustomerChance, int>();
            }
        }

        private IDataView<SecondaryGift, int> ViewSecondaryGift
        {
            get
            {
                return this.context.GetView<SecondaryGift, int>();
            }
        }

        /// <summary>
        /// Stages the customer and everything NewCustomer builds, saves them in one ApplyChanges,
        /// and only then links pending sales and points. Linking therefore runs against a customer
        /// that is already persisted, and a failure while linking surfaces after the customer has
        /// been saved.
        /// </summary>
        internal Customer AddCustomer(CustomerAddDto customerInfo, IUserManagementApplicationService userManagementSvc)
        {
            Customer customer;
            
            customer = this.NewCustomer(customerInfo, userManagementSvc);

            this.context.ApplyChanges();

            //En caso de existir pendientes para vincular
            this.LinkSalePendings(customer);

            return customer;
        }

        /// <summary>
        /// Saving wrapper around NewCustomerPoints: the same rules on the event code and the amount
        /// apply, and the entry is written at once.
        /// </summary>
        internal CustomerPointsLog AddCustomerPoints(Guid customerId, string eventTypeCode, int? points = null, DateTimeOffset? logDate = null, string note = null)
        {
            CustomerPointsLog customerPoints;

            customerPoints = this.NewCustomerPoints(customerId, eventTypeCode, note, points, logDate);

            this.context.ApplyChanges();

            return customerPoints;
        }

        /// <summary>
        /// Stages one points entry without saving it. BonusByExtraDataForm and
        /// BonusByComplementaryDataForm have fixed amounts of 20 and 10 and must be called with
        /// points null. Every other known event type needs points supplied. An unknown code throws
        /// CodePointsNotExists.
        /// </summary>
        internal CustomerPointsLog NewCustomerPoints(Guid customerId, string eventTypeCode, string note, int? points = null, DateTimeOffset? logDate = null)
        {
            CustomerPointsLog customerPoints;

            // The code is checked against all EventType values ignoring case, so an unknown code
            // fails before any amount logic runs.
            if(!CodeConst.EventType.Values().Any(r => r.Code.Equals(eventTypeCode, StringComparison.InvariantCultureIgnoreCase))) 
            {
                throw BusinessRulesCode.CodePointsNotExists.NewBusinessException(eventTypeCode);
            }

            // Each configured amount is stored as the text "amount,hash", where the hash comes
            // from CryptPoints over the amount and the event code. The pair is checked again below
            // before the amount is trusted.
            Dictionary<string, string> configPoints = new Dictionary<string, string>();
            
            AddPointConfig(configPoints, CodeConst.EventType.BonusByExtraDataForm.Code, 20);
            AddPointConfig(configPoints, CodeConst.EventType.BonusByComplementaryDataForm.Code, 10);

            string pointsHash;
            // TryGetValue leaves pointsHash null for event types without a fixed amount, which
            // sends them down the caller-supplied path.
            configPoints.TryGetValue(eventTypeCode, out pointsHash);
            
            // Exactly one source of the amount is allowed: no fixed amount and no points throws
            // PointsNotSet, and both throws PointsInformedAndSet. For example,
            // BonusByExtraDataForm with points 5 throws, while any other known event type with
            // points -30 passes.
            if(string.IsNullOrWhiteSpace(pointsHash) && !points.HasValue)
            {
                throw BusinessRulesCode.PointsNotSet.NewBusinessException();
            }

            if(!string.IsNullOrWhiteSpace(pointsHash) && points.HasValue)
            {
                throw BusinessRulesCode.PointsInformedAndSet.NewBusinessException();
            }

            int realPoints;

            if(!string.IsNullOrWhiteSpace(pointsHash)) 
            {
                // Example: for BonusByExtraDataForm the stored text begins with "20,". realPoints
                // becomes 20, the hash of "20" plus the code is recomputed, and it must equal the
                // text after the comma or ConfigPointsIncorrect is thrown.
                var pointSplit = pointsHash.Split(',');
                realPoints = int.Parse(pointSplit[0]);

                string cryptPoints = CryptPoints(eventTypeCode, realPoints);

                if(cryptPoints != pointSplit[1])
                {
                    throw BusinessRulesCode.ConfigPointsIncorrect.NewBusinessException(eventTypeCode);
                }
            }
            else {
                // The checks above guarantee that points has a value on this path.
                realPoints = points ?? 0;
            }
            
            // A missing date defaults to the current local time with its offset.
            logDate = logDate ?? DateTimeOffset.Now;

            customerPoints = new CustomerPointsLog 
            {
                LogDate = logDate.Value,
                Note = note,
                Points = realPoints,
                EventTypeCode = eventTypeCode,
                CustomerId = customerId
            };

            // Added to the view but not saved; AddCustomerPoints or a later ApplyChanges by the
            // caller persists it.
            this.ViewCustomerPointsLog.Add(customerPoints);

            return customerPoints;
        }

        internal CustomerCard GetCustomerCard(int id)
        {
            return this.ViewCustomerCard
                .Get(id);
        }

        /// <summary>
        /// Matches the card number ignoring case and returns the first hit, or null when no card
        /// has that number.
        /// </summary>
        internal CustomerCard GetCustomerCard(string number)
        {
            return this.ViewCustomerCard
                .Query(SpecCustomerCardByNumber(number))
                .FirstOrDefault();
        }
        
        internal Customer GetCustomer(Guid id)
        {
            return this.ViewCustomer
                .Get(id);
        }

        /// <summary>
        /// Looks the customer up by both identity fields, each compared ignoring case; null when
        /// none matches. NewCustomer uses this to reject a second customer with the same identity.
        /// </summary>
        internal Customer GetCustomer(string uidCode, string uidSerie)
        {
            return this.ViewCustomer
                .Query(SpecCustomerFilterByUid(uidCode, uidSerie))
                .FirstOrDefault();
        }

        /// <summary>
        /// Unlike QueryCustomer this is neither paged nor sorted; a null filter yields every
        /// customer.
        /// </summary>
        internal IEnumerable<Customer> GetCustomerForMailing(ICollection<FilterInfo> filter)
        {
            return this.ViewCustomer
                .Query(GetCustomerSpecification(filter));
        }

        /// <summary>
        /// Updates the user record held by the user management service, then the local customer and
        /// person, saves, and links pending sales. An unknown id throws CustomerNotExists. The user
        /// record is modified before ApplyChanges runs.
        /// </summary>
        internal Customer ModifyCustomer(CustomerDto customerInfo, IUserManagementApplicationService userManagementSvc)
        {            
            var customer = this.GetCustomer(customerInfo.Id);

            if(customer == null)
            {   
                throw new BusinessRulesException(BusinessRulesCode.CustomerNotExists.Message, BusinessRulesCode.CustomerNotExists.Code);
            }

            var user = userManagementSvc.GetUser(customer.UserId);
            // A blank email is replaced by the same fixed default email that NewCustomer uses, so
            // the user record always carries an email value.
            user.Email = string.IsNullOrWhiteSpace(customerInfo.Person.Email) ? "nomail@none.com" : customerInfo.Person.Email;
            user.UidSerie = customerInfo.Person.UidSerie;
            user.UidCode = customerInfo.Person.UidCode;
            user.FirstName = customerInfo.Person.FirstName;
            user.LastName = customerInfo.Person.LastName;
            userManagementSvc.ModifyUser(user);

            // The archive timestamp is reset to now on every save with VisedAndFiled set, and
            // cleared when it is false.
            customer.ArchivedForm = customerInfo.VisedAndFiled ? DateTimeOffset.Now : null;
            
            var personService = new PersonService(this.context);
            personService.UpdatePerson(customerInfo.Person, customer.Person);
            
            this.ViewCustomer.Modify(customer);
            
            this.context.ApplyChanges();

            //En caso de existir pendientes para vincular
            this.LinkSalePendings(customer);

            return customer;
        }

        /// <summary>
        /// Edits the card behind a customer card through CardService. A caller that already holds
        /// the customer card can pass it to skip the lookup by cardInfo.Id. Nothing is saved here.
        /// </summary>
        internal CustomerCard UpdateCustomerCard(CardDto cardInfo, CustomerCard customerCard = null)
        {
            customerCard = customerCard ?? this.GetCustomerCard(cardInfo.Id);

            if(customerCard == null)
            {   
                throw new BusinessRulesException(BusinessRulesCode.CardNotExists.Message, BusinessRulesCode.CardNotExists.Code);
            }

            var cardService = new CardService(this.context);
            cardService.UpdateCard(cardInfo, customerCard.Card);

            return customerCard;
        }

        /// <summary>
        /// Builds, without adding it to any view, the link between a customer and a card. It
        /// rejects a number already linked to a customer with CustomerCardPrevious and evaluates
        /// pending affiliations for the customer's identity. It then obtains the card from
        /// CardService.GetOrNewCard.
        /// </summary>
        internal CustomerCard NewCustomerCard(CardDto cardInfo, Customer customer)
        {
            if(customer == null)
            {
                throw new ArgumentNullException("customer");
            }

            var customerCard = this.GetCustomerCard(cardInfo.Number);
            
            if(customerCard != null)
            {
                throw new BusinessRulesException(BusinessRulesCode.CustomerCardPrevious.Message, BusinessRulesCode.CustomerCardPrevious.Code);
            }

            this.EvalPendingAffiliate(
                customer.Person.UidCode, 
                customer.Person.UidSerie, 
                cardInfo.Number,
                cardInfo.ValidSince);
            
            // The default holder, the person's full name, is written back into the caller's
            // cardInfo, so the DTO changes as a side effect.
            cardInfo.Holder = string.IsNullOrWhiteSpace(cardInfo.Holder)
                ? customer.Person.FullName
                : cardInfo.Holder;

            var cardService = new CardService(this.context);
            var card = cardService.GetOrNewCard(cardInfo);            
            
            // The customer card takes the card's Id as its own key and points at both the card and
            // the customer.
            customerCard = new CustomerCard
            {
                Id = card.Id,
                Card = card,
                CustomerId = customer.Id,
                Customer = customer
            };

            // Runs after the new link points at the customer, because it reads Customer.Cards to
            // decide which active card gets deactivated.
            InvalidateCustomerCard(customerCard);

            return customerCard;
        }

        /// <summary>
        /// Adds the card link to the view, saves, and links pending sales. The returned customer is
        /// the one loaded at the start; an unknown id throws CustomerNotExists.
        /// </summary>
        internal Customer AddCustomerCard(Guid customerId, CardDto customerCardInfo)
        {  
            var customer = this.GetCustomer(customerId);

            if(customer == null)
            {
                throw BusinessRulesCode.CustomerNotExists.NewBusinessException();
            }

            var customerCard = this.NewCustomerCard(customerCardInfo, customer);
            
            this.ViewCustomerCard.Add(customerCard);

            this.context.ApplyChanges();

            //En caso de existir pendientes para vincular
            this.LinkSalePendings(customer);

            return customer;
        }

        /// <summary>
        /// Builds the sort list from sortInfo in the given order, so earlier entries act as the
        /// primary keys. Unknown field names are skipped silently. sortInfo is enumerated directly,
        /// so it must not be null.
        /// </summary>
        internal IEnumerable<Customer> QueryCustomer(
            int pageIndex, 
            int pageSize, 
            ICollection<SortInfo> sortInfo, 
            ICollection<FilterInfo> filterInfo)
        {
            var orderInfo = new List<IOrderByExpression<Customer>>();

            foreach(var item in sortInfo)
            {
                if(item.Field.Equals("LastName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Person.LastName, item.Direction));
                }

                if (item.Field.Equals("FirstName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Person.FirstName, item.Direction));
                }

                // Sorting by Uid adds two keys, code and then series, both in the same direction.
                if (item.Field.Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Person.UidCode, item.Direction));
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Person.UidSerie, item.Direction));
                }

                if (item.Field.Equals("GenderCode", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Person.GenderCode, item.Direction));
                }

                if (item.Field.Equals("Email", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Person.Email, item.Direction));
                }

                if (item.Field.Equals("CardNumber", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Sorts by the number of the first linked card, which is not necessarily the
                    // active one.
                    orderInfo.Add(new OrderByExpression<Customer, string>(pt => pt.Cards.FirstOrDefault().Card.Number, item.Direction));
                }

                if (item.Field.Equals("FormDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderInfo.Add(new OrderByExpression<Customer, DateTime>(pt => pt.FormDate, item.Direction));
                }
            }

            // Paging, sorting and filtering go to the view in one call. CountCustomer builds its
            // filter with the same GetCustomerSpecification, so totals agree with the pages.
            return this.ViewCustomer
                .Query(pageIndex, pageSize, orderInfo.ToArray(), GetCustomerSpecification(filterInfo));      
        }

        internal int CountCustomer(ICollection<FilterInfo> filterInfo)
        {
            return this.ViewCustomer
                .Count(GetCustomerSpecification(filterInfo));      
        }

        /// <summary>
        /// Delegates to SaleService. NewCustomer and NewCustomerCard call it before they build the
        /// new customer or card.
        /// </summary>
        internal void EvalPendingAffiliate(string uidCode, string uidSerie, string customerCardNumber, DateTime formDate)
        {
            var saleService = new SaleService(this.context);
            saleService.EvalPendingAffiliate(uidCode, uidSerie, customerCardNumber, formDate);
        }

        /// <summary>
        /// Throws CustomerNotExists for an unknown id. A customer without EnrolledId passes
        /// Guid.Empty to GetStaff, and the result is mapped to StaffEnrolledDto by the type
        /// adapter.
        /// </summary>
        internal StaffEnrolledDto GetEnrolledStaff(Guid customerId)
        {
            Customer customer;

            customer = this.GetCustomer(customerId);

            if(customer == null)
            {
                throw BusinessRulesCode.CustomerNotExists.NewBusinessException();
            }

            var staffService = new StaffService(this.context);

            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            return typeAdapter.Adapt<StaffEnrolledDto>(staffService.GetStaff(customer.EnrolledId.GetValueOrDefault()));
        }

        /// <summary>
        /// Statement of the 50 most recent points entries with running balances, plus the sales and
        /// exchanges made since the oldest of those entries, newest first. Points is still the
        /// total over the whole log.
        /// </summary>
        internal CustomerMovementsDto GetCustomerMovements(Guid customerId)
        {   
            var customer = this.GetCustomer(customerId);

            if(customer == null)
            {
                throw BusinessRulesCode.CustomerNotExists.NewBusinessException();
            }

            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            var customerMovementsDto = typeAdapter.Adapt<CustomerMovementsDto>(customer);

            customerMovementsDto.Points = customer.PointsLog.Sum(r => r.Points);

            customerMovementsDto.PointsMovements = customer.PointsLog
                .OrderByDescending(r => r.LogDate)   
                .Take(50)             
                .Select(r => new PointsMovementsDto
                    {
                        Date = r.LogDate,
                        Points = r.Points,
                        EventTypeCode = r.EventTypeCode,
                        Note = r.Note
                    })
                .ToList();

            // The cast to nullable makes Min return null on an empty list instead of throwing.
            // minDate then becomes the default value, and every sale and exchange is included.
            var minDate = customerMovementsDto.PointsMovements.Min(r => (DateTimeOffset?)r.Date) ?? default(DateTimeOffset);

            // The opening balance is the sum of all points logged before the window. Example:
            // entries of +100 and +50 before minDate, then window entries of +20 and -30 in date
            // order, give accumulated values of 170 and 140.
            var pointsBeforeStarting = customer.PointsLog.Where(r => r.LogDate < minDate).Sum(r => r.Points);

            // Walked oldest first, so each AccumulatedPoints is the balance right after that
            // entry; the list itself stays newest first.
            foreach(var item in customerMovementsDto.PointsMovements.OrderBy(r => r.Date))
            {
                pointsBeforeStarting += item.Points;

                item.AccumulatedPoints = pointsBeforeStarting;
            }

            // Sales and exchanges are mapped to one DTO shape, merged with Union and sorted newest
            // first. Points comes from each operation's own points entry, and Invalidated is true
            // when an invalidation entry is attached. On sale lines the name falls back to the POS
            // article reference when no article is linked. Lines with a promotion get type
            // Promotion and the promotion name as their group. Lines are ordered by type, then
            // group.
            customerMovementsDto.SaleBuyMovements = customer.Sales
                .Where(r => r.SaleDate >= minDate)
                .Select(r => new SaleBuyMovementsDto
                    {
                        Date = r.SaleDate,
                        Points = r.PointsLog.Points,
                        MovementTypeCode = "Sale",
                        BranchOfficeName = r.BranchOffice.Name,
                        BranchOfficeCode = r.BranchOffice.Code,
                        FranchiseGroupName = r.BranchOffice.FranchiseGroup.Name,
                        Address = r.BranchOffice.AddressId.HasValue ? typeAdapter.Adapt<AddressDto>(r.BranchOffice.Address) : null,
                        Invalidated = r.InvalidatedPointsLogId.HasValue,
                        Detail = r.Detail
                            .Select(s => new SaleBuyMovementsItemDto
                            {
                                Amount = s.Amount,
                                ArticleId = s.ArticleId,
                                ArticleName = s.Article == null ? s.PosArticleRef : s.Article.Name,
                                MovementItemTypeCode = s.SalePromotionId.HasValue ? "Promotion" : "SaleItem",
                                GroupDescription = s.SalePromotion == null ? string.Empty : s.SalePromotion.Promotion.Name,
                                GroupId = s.SalePromotionId
                            })
                            .OrderBy(t => t.MovementItemTypeCode)
                            .ThenBy(u => u.GroupId)                            
                            .ToList(),
                        SaleOperationCode = FormatOperationCode(r.Id)
                    })
                .Union(customer.Exchanges
                .Where(r => r.ExchangeDate >= minDate)
                .Select(r => new SaleBuyMovementsDto
                    {
                        Date = r.ExchangeDate,
                        Points = r.PointsLog.Points,
                        MovementTypeCode = "Exchange",
                        BranchOfficeName = r.BranchOffice.Name,
                        BranchOfficeCode = r.BranchOffice.Code,
                        FranchiseGroupName = r.BranchOffice.FranchiseGroup.Name,
                        Address = r.BranchOffice.AddressId.HasValue ? typeAdapter.Adapt<AddressDto>(r.BranchOffice.Address) : null,
                        Invalidated = r.InvalidatedPointsLogId.HasValue,
                        Detail = r.Detail
                            .Select(s => new SaleBuyMovementsItemDto
                            {
                                Amount = s.Amount,
                                ArticleId = s.ArticleId,
                                ArticleName = s.Article.Name,
                                MovementItemTypeCode = "Exchange",
                                GroupDescription = s.ExchangeExchangeOption.ExchangeOption.Name,
                                GroupId = s.ExchangeExchangeOptionId
                            })
                            .OrderBy(t => t.MovementItemTypeCode)
                            .ThenBy(u => u.GroupId)                            
                            .ToList(),
                        ExchangeOperationCode = FormatOperationCode(r.Id)
                    }))
                .OrderByDescending(r => r.Date)
                .ToList();                

            return customerMovementsDto;
        }

        /// <summary>
        /// Same statement restricted to a date range inclusive at both ends, with no cap on the
        /// number of entries. The opening balance counts every entry before fromDate, and Points
        /// still totals the whole log.
        /// </summary>
        internal CustomerMovementsDto GetCustomerMovementsByDate(Guid customerId, DateTime fromDate, DateTime toDate)
        {   
            var customer = this.GetCustomer(customerId);

            if(customer == null)
            {
                throw BusinessRulesCode.CustomerNotExists.NewBusinessException();
            }

            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            var customerMovementsDto = typeAdapter.Adapt<CustomerMovementsDto>(customer);

            customerMovementsDto.Points = customer.PointsLog.Sum(r => r.Points);

            customerMovementsDto.PointsMovements = customer.PointsLog
                .Where(r => r.LogDate >= fromDate && r.LogDate <= toDate)
                .OrderByDescending(r => r.LogDate)	            
                .Select(r => new PointsMovementsDto
                    {
                        Date = r.LogDate,
                        Points = r.Points,
                        EventTypeCode = r.EventTypeCode,
                        Note = r.Note
                    })
                .ToList();

            // Example: 80 points logged before fromDate, then in-range entries of +10 and +5, give
            // running balances of 90 and 95.
            var pointsBeforeStarting = customer.PointsLog.Where(r => r.LogDate < fromDate).Sum(r => r.Points);

            foreach(var item in customerMovementsDto.PointsMovements.OrderBy(r => r.Date))
            {
                pointsBeforeStarting += item.Points;

                item.AccumulatedPoints = pointsBeforeStarting;
            }

            customerMovementsDto.SaleBuyMovements = customer.Sales
                .Where(r => r.SaleDate >= fromDate && r.SaleDate <= toDate)
                .Select(r => new SaleBuyMovementsDto
                    {
                        Date = r.SaleDate,
                        Points = r.PointsLog.Points,
                        MovementTypeCode = "Sale",
                        BranchOfficeName = r.BranchOffice.Name,
                        BranchOfficeCode = r.BranchOffice.Code,
                        FranchiseGroupName = r.BranchOffice.FranchiseGroup.Name,
                        Address = r.BranchOffice.AddressId.HasValue ? typeAdapter.Adapt<AddressDto>(r.BranchOffice.Address) : null,
                        Invalidated = r.InvalidatedPointsLogId.HasValue,
                        Detail = r.Detail
                            .Select(s => new SaleBuyMovementsItemDto
                            {
                                Amount = s.Amount,
                                ArticleId = s.ArticleId,
                                ArticleName = s.Article == null ? s.PosArticleRef : s.Article.Name,
                                MovementItemTypeCode = s.SalePromotionId.HasValue ? "Promotion" : "SaleItem",
                                GroupDescription = s.SalePromotion == null ? string.Empty : s.SalePromotion.Promotion.Name,
                                GroupId = s.SalePromotionId
                            })
                            .OrderBy(t => t.MovementItemTypeCode)
                            .ThenBy(u => u.GroupId)                            
                            .ToList(),
                        SaleOperationCode = FormatOperationCode(r.Id)
                    })
                .Union(customer.Exchanges
                .Where(r => r.ExchangeDate >= fromDate && r.ExchangeDate <= toDate)
                .Select(r => new SaleBuyMovementsDto
                    {
                        Date = r.ExchangeDate,
                        Points = r.PointsLog.Points,
                        MovementTypeCode = "Exchange",
                        BranchOfficeName = r.BranchOffice.Name,
                        BranchOfficeCode = r.BranchOffice.Code,
                        FranchiseGroupName = r.BranchOffice.FranchiseGroup.Name,
                        Address = r.BranchOffice.AddressId.HasValue ? typeAdapter.Adapt<AddressDto>(r.BranchOffice.Address) : null,
                        Invalidated = r.InvalidatedPointsLogId.HasValue,
                        Detail = r.Detail
                            .Select(s => new SaleBuyMovementsItemDto
                            {
                                Amount = s.Amount,
                                ArticleId = s.ArticleId,
                                ArticleName = s.Article.Name,
                                MovementItemTypeCode = "Exchange",
                                GroupDescription = s.ExchangeExchangeOption.ExchangeOption.Name,
                                GroupId = s.ExchangeExchangeOptionId
                            })
                            .OrderBy(t => t.MovementItemTypeCode)
                            .ThenBy(u => u.GroupId)                            
                            .ToList(),
                        ExchangeOperationCode = FormatOperationCode(r.Id)
                    }))
                .OrderByDescending(r => r.Date)
                .ToList();                

            return customerMovementsDto;
        }

        /// <summary>
        /// Whole points history with running balances, plus the sales or exchanges whose formatted
        /// operation code equals operationId. An operationType of "Sale" in any case selects sales;
        /// any other value searches exchanges.
        /// </summary>
        internal CustomerMovementsDto GetCustomerMovementsByCode(Guid customerId, string operationId, string operationType)
        {   
            var customer = this.GetCustomer(customerId);

            if(customer == null)
            {
                throw BusinessRulesCode.CustomerNotExists.NewBusinessException();
            }

            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            var customerMovementsDto = typeAdapter.Adapt<CustomerMovementsDto>(customer);

            customerMovementsDto.Points = customer.PointsLog.Sum(r => r.Points);

            customerMovementsDto.PointsMovements = customer.PointsLog
                .OrderByDescending(r => r.LogDate)
                .Select(r => new PointsMovementsDto
                    {
                        Date = r.LogDate,
                        Points = r.Points,
                        EventTypeCode = r.EventTypeCode,
                        Note = r.Note
                    })
                .ToList();

            // minDate is the earliest entry of the whole log. The opening balance below therefore
            // sums no entries and starts at zero.
            var minDate = customerMovementsDto.PointsMovements.Min(r => r.Date);

            var pointsBeforeStarting = customer.PointsLog.Where(r => r.LogDate < minDate).Sum(r => r.Points);

            foreach(var item in customerMovementsDto.PointsMovements.OrderBy(r => r.Date))
            {
                pointsBeforeStarting += item.Points;

                item.AccumulatedPoints = pointsBeforeStarting;
            }

            // Example: operationId "000-001-234" matches the sale with Id 1234. Each candidate's
            // Id is formatted with FormatOperationCode and compared ignoring case.
            if(operationType.Equals("Sale", StringComparison.CurrentCultureIgnoreCase)) 
            {
                customerMovementsDto.SaleBuyMovements = customer.Sales
                    .Where(r => FormatOperationCode(r.Id).Equals(operationId, StringComparison.CurrentCultureIgnoreCase))
                    .Select(r => new SaleBuyMovementsDto
                        {
                            Date = r.SaleDate,
                            Points = r.PointsLog.Points,
                            MovementTypeCode = "Sale",
                            BranchOfficeName = r.BranchOffice.Name,
                            BranchOfficeCode = r.BranchOffice.Code,
                            FranchiseGroupName = r.BranchOffice.FranchiseGroup.Name,
                            Address = r.BranchOffice.AddressId.HasValue ? typeAdapter.Adapt<AddressDto>(r.BranchOffice.Address) : null,
                            Invalidated = r.InvalidatedPointsLogId.HasValue,
                            Detail = r.Detail
                                .Select(s => new SaleBuyMovementsItemDto
                                {
                                    Amount = s.Amount,
                                    ArticleId = s.ArticleId,
                                    ArticleName = s.Article == null ? s.PosArticleRef : s.Article.Name,
                                    MovementItemTypeCode = s.SalePromotionId.HasValue ? "Promotion" : "SaleItem",
                                    GroupDescription = s.SalePromotion == null ? string.Empty : s.SalePromotion.Promotion.Name,
                                    GroupId = s.SalePromotionId
                                })
                                .OrderBy(t => t.MovementItemTypeCode)
                                .ThenBy(u => u.GroupId)                            
                                .ToList(),
                            SaleOperationCode = FormatOperationCode(r.Id)
                        })
                    .OrderByDescending(r => r.Date)
                    .ToList();
            } 
            else
            {
                        // Exchanges are matched the same way on their own Ids, so one code can
                        // name both a sale and an exchange; operationType decides which is
                        // returned.
                        customerMovementsDto.SaleBuyMovements = customer.Exchanges
                    .Where(r => FormatOperationCode(r.Id).Equals(operationId, StringComparison.CurrentCultureIgnoreCase))
                    .Select(r => new SaleBuyMovementsDto
                        {
                            Date = r.ExchangeDate,
                            Points = r.PointsLog.Points,
                            MovementTypeCode = "Exchange",
                            BranchOfficeName = r.BranchOffice.Name,
                            BranchOfficeCode = r.BranchOffice.Code,
                            FranchiseGroupName = r.BranchOffice.FranchiseGroup.Name,
                            Address = r.BranchOffice.AddressId.HasValue ? typeAdapter.Adapt<AddressDto>(r.BranchOffice.Address) : null,
                            Invalidated = r.InvalidatedPointsLogId.HasValue,
                            Detail = r.Detail
                                .Select(s => new SaleBuyMovementsItemDto
                                {
                                    Amount = s.Amount,
                                    ArticleId = s.ArticleId,
                                    ArticleName = s.Article.Name,
                                    MovementItemTypeCode = "Exchange",
                                    GroupDescription = s.ExchangeExchangeOption.ExchangeOption.Name,
                                    GroupId = s.ExchangeExchangeOptionId
                                })
                                .OrderBy(t => t.MovementItemTypeCode)
                                .ThenBy(u => u.GroupId)                            
                                .ToList(),
                            ExchangeOperationCode = FormatOperationCode(r.Id)
                        })
                    .OrderByDescending(r => r.Date)
                    .ToList();
            }

            return customerMovementsDto;
        }

        /// <summary>
        /// Formats an id with the custom pattern 000-000-000: 1234 gives 000-001-234 and 7 gives
        /// 000-000-007. Ids longer than nine digits widen the first group, so 1234567890 gives
        /// 1234-567-890.
        /// </summary>
        private static string FormatOperationCode(int code)
        {
            return code.ToString("000-000-000");
        }

        /// <summary>
        /// Starts from a specification that accepts everything and ANDs one clause per recognised
        /// filter entry. Entries with other Spec names are ignored, and a null collection returns
        /// the accept-all specification. Repeated entries each add their own clause.
        /// </summary>
        private static Specification<Customer> GetCustomerSpecification(IEnumerable<FilterInfo> filterInfo)
        {
            Specification<Customer> specCustomer = new TrueSpecification<Customer>();

            if (filterInfo == null)
            {
                return specCustomer;
            }

            foreach (var item in filterInfo)
            {
                if (item.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByFullSearch(item.Value);
                }

                if (item.Spec.Equals("Location", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByLocation(item.Value);
                }

                if (item.Spec.Equals("FranchiseGroup", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByFranchiseGroup(item.Value);
                }

                if (item.Spec.Equals("BranchOffice", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByBranchOffice(item.Value);
                }

                if (item.Spec.Equals("BranchOfficeList", StringComparison.InvariantCultureIgnoreCase))
                {
                    // List filters take comma-separated GUIDs. Guid.Parse throws on any malformed
                    // item, including the empty item left by a trailing comma.
                    specCustomer &= SpecCustomerByBranchOfficeList(new List<Guid>(item.Value.Split(',').Select(Guid.Parse)));
                }

                if (item.Spec.Equals("IdList", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByGuidList(new List<Guid>(item.Value.Split(',').Select(Guid.Parse)));
                }

                if (item.Spec.Equals("WithEmail", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByWithEmail();
                }

                // Birthday expects two tick counts separated by a comma, read by
                // SpecCustomerByBirthday.
                if (item.Spec.Equals("Birthday", StringComparison.InvariantCultureIgnoreCase))
                {
                    specCustomer &= SpecCustomerByBirthday(item.Value);
                }
            }

            return specCustomer;
        }

        /// <summary>
        /// A single text matches if it occurs, ignoring case, in the last name, first name or
        /// identity series, or in the number of any card that is not deactivated. The four tests
        /// are ORed together.
        /// </summary>
        private static Specification<Customer> SpecCustomerByFullSearch(string value)
        {
            Specification<Customer> specCustomer = new DirectSpecification<Customer>(c => c.Person.LastName.ToLower().Contains(value.ToLower()));

            specCustomer |= new DirectSpecification<Customer>(c => c.Person.FirstName.ToLower().Contains(value.ToLower()));

            specCustomer |= new DirectSpecification<Customer>(c => c.Person.UidSerie.ToLower().Contains(value.ToLower()));

            specCustomer |= new DirectSpecification<Customer>(c => c.Cards.Any(r => r.Card.Number.ToLower().Contains(value.ToLower()) && r.Card.DeactivatedDate == null));

            return specCustomer;
        }
        
        /// <summary>
        /// The comparison ignores case, so numbers that differ only in letter case count as the
        /// same card.
        /// </summary>
        private static Specification<CustomerCard> SpecCustomerCardByNumber(string number)
        {
            return new DirectSpecification<CustomerCard>(r => r.Card.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Only null counts as having no email, so an empty string passes this filter.
        /// </summary>
        private static Specification<Customer> SpecCustomerByWithEmail()
        {
            return new DirectSpecification<Customer>(r => r.Person.Email != null);
        }

        private static Specification<Customer> SpecCustomerFilterByUid(string uidCode, string uidSerie)
        {
            return new DirectSpecification<Customer>(
                c => c.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)
                    && c.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The location id must be decimal integer text, or int.Parse throws.
        /// </summary>
        private static Specification<Customer> SpecCustomerByLocation(string locationId)
        {
            return new DirectSpecification<Customer>(c => c.Person.Address.LocationId.Equals(int.Parse(locationId)));
        }

        /// <summary>
        /// Filters on the franchise group of the branch office that registered the customer; new
        /// Guid throws on malformed text.
        /// </summary>
        private static Specification<Customer> SpecCustomerByFranchiseGroup(string franchiseGroupId)
        {
            return new DirectSpecification<Customer>(c => c.RegisterBy.FranchiseGroupId.Equals(new Guid(franchiseGroupId)));
        }

        /// <summary>
        /// Matches the registering branch office, the same RegisterById that NewCustomer sets.
        /// </summary>
        private static Specification<Customer> SpecCustomerByBranchOffice(string branchOfficeId)
        {
            return new DirectSpecification<Customer>(c => c.RegisterById.Equals(new Guid(branchOfficeId)));
        }

        private static Specification<Customer> SpecCustomerByBranchOfficeList(ICollection<Guid> branchOfficeList)
        {
            return new DirectSpecification<Customer>(c => branchOfficeList.Contains(c.RegisterById));
        }

        private static Specification<Customer> SpecCustomerByGuidList(ICollection<Guid> guidList)
        {
            return new DirectSpecification<Customer>(c => guidList.Contains(c.Id));
        }

        /// <summary>
        /// Matches customers whose age in whole years grows between the day before the first date
        /// and the second date, so an anniversary of the birth date falls in that span. Each part
        /// is a DateTime tick count, and the time of day is dropped. Example: someone aged 29 the
        /// day before the start and 30 at the end gives floor values 29 and 30, and 29 &lt; 30
        /// matches. EntityFunctions.DiffDays only works when Entity Framework translates the query.
        /// </summary>
        private static Specification<Customer> SpecCustomerByBirthday(string birthdayDates)
        {
            var dates = birthdayDates.Split(',');
            var since = new DateTime(long.Parse(dates[0])).Date.AddDays(-1);
            var to = new DateTime(long.Parse(dates[1])).Date;
            return new DirectSpecification<Customer>(r => Math.Floor(System.Data.Objects.EntityFunctions.DiffDays(r.Person.BirthDate, since).Value / 365.242199) < Math.Floor(System.Data.Objects.EntityFunctions.DiffDays(r.Person.BirthDate, to).Value / 365.242199));
        }
        
        /// <summary>
        /// Stores "points,hash" under the event code. Dictionary.Add throws if the same code is
        /// configured twice.
        /// </summary>
        private static void AddPointConfig(IDictionary<string, string> configPoints, string key, int points)
        {
            configPoints.Add(key, $"{points},{CryptPoints(key, points)}");
        }

        /// <summary>
        /// Hashes the amount, written in invariant-culture text, followed by the key: amount 20 and
        /// code X hash the text "20X". The result therefore does not depend on the current culture.
        /// </summary>
        private static string CryptPoints(string key, int points)
        {
            return Crypto.GetHash(points.ToString(System.Globalization.CultureInfo.InvariantCulture) + key);  
        }

        /// <summary>
        /// Compares the new card with each active existing card of the customer and deactivates
        /// whichever has the earlier ValidSince, setting a fixed note and the current time.
        /// Example: an existing card valid since day 10 and a new card valid since day 5
        /// deactivates the new card. A tie deactivates the existing one.
        /// </summary>
        private static void InvalidateCustomerCard(CustomerCard newCustomerCard)
        {
            // A customer whose Cards collection is null has nothing to deactivate.
            if(newCustomerCard.Customer.Cards == null)
            {
                return;
            }

            foreach(var item in newCustomerCard.Customer.Cards.Where(r => !r.Card.DeactivatedDate.HasValue))
            {
                if(item.Card.ValidSince > newCustomerCard.Card.ValidSince)
                {
                    newCustomerCard.Card.DeactivateNote = "Nueva tarjeta asignada";
                    newCustomerCard.Card.DeactivatedDate = DateTimeOffset.Now;
                }
                else
                {
                    item.Card.DeactivateNote = "Nueva tarjeta asignada";
                    item.Card.DeactivatedDate = DateTimeOffset.Now;
                }
            }
        }

        /// <summary>
        /// Resolves the card by Id first and by number second. A card already linked to another
        /// customer throws CustomerCardPrevious, and one linked to this customer is returned as is.
        /// Otherwise NewCustomerCard builds a new link.
        /// </summary>
        private CustomerCard GetOrNewCustomerCard(CardDto cardInfo, Customer customer)
        {
            if(customer == null)
            {
                throw new ArgumentNullException("customer");
            }

            var customerCard = this.GetCustomerCard(cardInfo.Id) ?? this.GetCustomerCard(cardInfo.Number);
            
            if(customerCard != null && customer != null && customerCard.CustomerId != customer.Id)
            {
                throw new BusinessRulesException(BusinessRulesCode.CustomerCardPrevious.Message, BusinessRulesCode.CustomerCardPrevious.Code);
            }

            return customerCard ?? this.NewCustomerCard(cardInfo, customer);
        }

        /// <summary>
        /// Stages a new customer. It checks for a duplicate identity and an activated user and
        /// requires a valid branch office code. It then builds the person, the opening points
        /// entry, the first card and the login user, records who enrolled the customer, and awards
        /// data-completion bonuses. Nothing is saved here; AddCustomer saves it.
        /// </summary>
        private Customer NewCustomer(CustomerAddDto customerInfo, IUserManagementApplicationService userManagementSvc)
        {
            // The user link is built from the identity series with the format "{0}". It is used
            // below both to test for an activated user and to save the new user.
            var userLink = new UserLink(
                userManagementSvc, 
                "{0}", 
                customerInfo.Person.UidSerie);

            var customer = this.GetCustomer(customerInfo.Person.UidCode, customerInfo.Person.UidSerie);

            if(customer != null)
            {
                throw BusinessRulesCode.CustomerExists.NewBusinessException();
            }

            // If the user link reports an activated user, registration stops with UserExists, even
            // when no customer record exists.
            if(userLink.EvalIfActivated())
            {
                throw new BusinessRulesException(BusinessRulesCode.UserExists.Message, BusinessRulesCode.UserExists.Code);
            }

            if(customerInfo.BranchOfficeCode == null)
            {
                throw BusinessRulesCode.CustomerBranchOfficeCodeInvalidOrMissing.NewBusinessException();
            }

            // Pending affiliations are evaluated with the form date before any entity of the
            // customer is built.
            this.EvalPendingAffiliate(
                customerInfo.Person.UidCode,
                customerInfo.Person.UidSerie,
                customerInfo.CardNumber,
                customerInfo.FormDate);

            var personService = new PersonService(this.context);
            var person = personService.GetOrNewPerson(customerInfo.Person);

            // The customer takes the person's Id as its own key, so customer and person share one
            // Guid. FormDate keeps only the date part.
            customer = new Customer
            {
                Id = person.Id,
                Person = person,
                CreatedDate = DateTimeOffset.Now,
                FormDate = customerInfo.FormDate.Date,
                NonMandatoryData = customerInfo.NonMandatoryData
            };

            var franchiseService = new FranchiseService(this.context);
            var branchOffice = franchiseService.GetBranchOffice(customerInfo.BranchOfficeCode);

            if(branchOffice == null)
            {
                throw BusinessRulesCode.CustomerBranchOfficeCodeInvalidOrMissing.NewBusinessException();
            }

            customer.RegisterById = branchOffice.Id;

            // Every new customer starts with a zero-point entry for the NewCustomer event, dated
            // at creation.
            customer.PointsLog = new List<CustomerPointsLog>
                    {
                        new CustomerPointsLog
                        {
                            EventTypeCode = CodeConst.EventType.NewCustomer.Code,
                            Points = 0,
                            LogDate = customer.CreatedDate,
                            Note = CodeConst.EventType.NewCustomer.Description
                        }
                    };

            // The first card's holder is "LASTNAME, FIRSTNAME" in upper case, and its validity
            // starts on the form date. InvalidateCustomerCard compares that date when more cards
            // are added later.
            customer.Cards = new List<CustomerCard>
                    {
                        this.GetOrNewCustomerCard(
                            new CardDto
                                {
                                   Number = customerInfo.CardNumber,
                                   BranchOfficeId = branchOffice.Id,
                                   Holder = $"{customer.Person.LastName.ToUpper()}, {customer.Person.FirstName.ToUpper()}",
                                    ValidSince = customerInfo.FormDate.Date
                                }, customer) 
                    };

            // The login user gets no roles, the customer scope and staff role, and the same
            // default email rule as ModifyCustomer. It also gets two user attributes, customer id
            // and person id, both holding the person's Id.
            var user = userLink.Save(
                new
                {
                    customerInfo.Person.FirstName,
                    customerInfo.Person.LastName,
                    customerInfo.Person.UidCode,
                    customerInfo.Person.UidSerie,
                    Roles = new List<string>(),
                    ScopeCode = CodeConst.Scope.Customer.Code,
                    StaffRoleCode = CodeConst.StaffRole.Customer.Code,
                    Email = string.IsNullOrWhiteSpace(customerInfo.Person.Email) ? "nomail@none.com" : customerInfo.Person.Email,
                    Attributes = new List<AttributeValueDto>
                        {
                            new AttributeValueDto
                                {
                                    ApplyToUser = true,
                                    AttributeCode = CodeConst.Attribute.CustomerId.Code,
                                    Value = person.Id.ToString()
                                },
                            new AttributeValueDto
                                {
                                    ApplyToUser = true,
                                    AttributeCode = CodeConst.Attribute.PersonId.Code,
                                    Value = person.Id.ToString()
                                }
                        }
                });

            // The enrolling staff member is found by user name and must carry a StaffId attribute
            // whose value is GUID text. A missing user or attribute throws
            // CustomerEnrolledNotExists.
            var enrolledUser = userManagementSvc.GetUser(customerInfo.UserNameEnrolled);

            if(enrolledUser == null)
            {
                throw BusinessRulesCode.CustomerEnrolledNotExists.NewBusinessException();
            }

            var attributeValue = enrolledUser.Attributes.FirstOrDefault(a => a.AttributeCode.Equals(CodeConst.Attribute.StaffId.Code));

            if(attributeValue == null)
            {
                throw BusinessRulesCode.CustomerEnrolledNotExists.NewBusinessException();
            }
            
            customer.EnrolledId = new Guid(attributeValue.Value);
            customer.UserId = user.Id;
            
            // Bonus entries are staged separately in the points view under the customer's Id, in
            // addition to the opening entry in PointsLog. Each takes the fixed amount configured
            // in NewCustomerPoints.
            if(person.Address != null 
                && !string.IsNullOrWhiteSpace(person.Address.Street)) 
            {
                this.NewCustomerPoints(customer.Id, CodeConst.EventType.BonusByComplementaryDataForm.Code, CodeConst.EventType.BonusByComplementaryDataForm.Description);
            }

            if(customerInfo.NonMandatoryData) 
            {
                //Agregar puntos por completar datos personales
                this.NewCustomerPoints(customer.Id, CodeConst.EventType.BonusByExtraDataForm.Code, CodeConst.EventType.BonusByExtraDataForm.Description);
            }

            // The customer is added to its view only at the end, so an exception thrown by any
            // earlier check leaves the customer itself unstaged.
            this.ViewCustomer.Add(customer);
            return customer;
        }

        /// <summary>
        /// The promotions won by the customer that are still to be used today in the given time zone; null when there is no such customer
        /// </summary>
        internal Specification<CustomerPromotion> SpecCustomerPromotion(string uidCode, string uidSerie, TimeZoneInfo timeZone)
        {
            var customer = this.GetCustomer(uidCode, uidSerie);
            if (customer == null)
            {
                return null;
            }

            // Today is the calendar date in the given zone, so a promotion valid up to a date
            // stays usable until midnight in that zone. Both bounds are inclusive, and null means
            // unbounded.
            var today = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, timeZone).Date;
            return new DirectSpecification<CustomerPromotion>(cp => cp.CustomerId == customer.Id
                && cp.SaleId == null && cp.DeactivatedDate == null
                && (cp.ValidSinceDate == null || cp.ValidSinceDate <= today)
                && (cp.ValidToDate == null || cp.ValidToDate >= today));
        }

        /// <summary>
        /// The promotions won by the customer that no sale has used yet
        /// </summary>
        internal IEnumerable<CustomerPromotion> GetCustomerPromotionsByCustomerId(Guid customerId)
        {
            return this.ViewCustomerPromotion.Query(cp => cp.CustomerId == customerId && cp.SaleId == null && cp.DeactivatedDate == null);
        }

        internal CustomerPromotion GetCustomerPromotionById(int customerPromotionId)
        {
            return this.ViewCustomerPromotion.Get(customerPromotionId);
        }

        /// <summary>
        /// Promotions of one kind that a given sale consumed for a given customer.
        /// </summary>
        internal IEnumerable<CustomerPromotion> GetCustomerPromotionsBySaleCustomerPromotion(Guid customerId, int promotionId, int saleId)
        {
            return this.ViewCustomerPromotion.Query(cp => cp.CustomerId == customerId && cp.PromotionId == promotionId && cp.SaleId == saleId);
        }

        /// <summary>
        /// Marks the promotion as modified without saving; a later ApplyChanges persists it.
        /// </summary>
        internal void ModifyCustomerPromotion(CustomerPromotion customerPromotion)
        {
            this.ViewCustomerPromotion.Modify(customerPromotion);
        }

        internal IEnumerable<CustomerPointsLog> GetCustomerPointsLog(Guid customerId)
        {
            return this.ViewCustomerPointsLog.Query(l => l.CustomerId == customerId);
        }

        internal CustomerChance GetCustomerChanceById(int customerChanceId)
        {
            return this.ViewCustomerChance.Get(customerChanceId);
        }

        /// <summary>
        /// First gift for the customer and sale, or null. If several exist, the one returned
        /// depends on the query order.
        /// </summary>
        internal SecondaryGift GetSecondaryGiftByCustomerAndSale(Guid customerId, int saleId)
        {
            return this.ViewSecondaryGift.Query(g => g.CustomerId == customerId && g.SaleId == saleId).FirstOrDefault();
        }

        /// <summary>
        /// Links pending sales first and then pending card points, passing this service to both.
        /// Business rule exceptions pass through unchanged. Any other exception is rethrown as
        /// LinkSalePendigFail carrying only the original message.
        /// </summary>
        private void LinkSalePendings(Customer customer)
        {
            try 
            {
                var saleService = new SaleService(this.context);
                saleService.LinkSalePendings(customer, this);
                new CardService(this.context).LinkPendingPoints(customer, this);
            }
            catch(BusinessRulesException)
            {
                throw;
            } 
            catch(Exception ex)
            {
                throw BusinessRulesCode.LinkSalePendigFail.NewBusinessException(ex.Message);
            }
        }
    }
}
