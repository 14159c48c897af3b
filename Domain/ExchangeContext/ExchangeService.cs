/*
 * Records and reverses point redemptions. NewExchange checks the customer's point balance against
 * the chosen exchange options and writes a negative points log. It then builds the Exchange, and
 * for customers aged 18 or more who are under the 40000 chance cap it adds a CustomerChance for
 * each detail whose article is a chance. NewExchange only stages these changes, so AddExchange
 * wraps it and calls Context.ApplyChanges. InvalidateExchange runs a chain of checks, writes a
 * crediting points log, marks linked chances invalidated and commits, and GetCustomerAge drives
 * the age gate on chances.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeContext;
using VallaLio.Seed.NLayer.Data;
using System.Linq;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Seed.NLayer.Domain;
using static VallaLio.Solution.SmartLoyalty.Code.CodeConst;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using Chance = VallaLio.Solution.SmartLoyalty.Domain.CampaignContext.Chance;
using GiftType = VallaLio.Solution.SmartLoyalty.Domain.CampaignContext.GiftType;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext
{
    internal class ExchangeService : DomainService
    {
        public ExchangeService(IDataContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Each property calls Context.GetView anew on every access rather than keeping a view.
        /// </summary>
        private IDataView<Exchange, int> ViewExchange { get { return Context.GetView<Exchange, int>(); } }
        private IDataView<Chance, int> ViewChance { get { return Context.GetView<Chance, int>(); } }
        private IDataView<CustomerChance, int> ViewCustomerChance { get { return Context.GetView<CustomerChance, int>(); } }
        private IDataView<GiftType, int> ViewGiftTypes { get { return Context.GetView<GiftType, int>(); } }

        /// <summary>
        /// Agrega el canje
        /// </summary>
        /// <param name="exchangeInfo">Canje a agregar</param>
        /// <returns>exchange</returns>
        public Exchange AddExchange(ExchangeDto exchangeInfo)
        {
            // NewExchange commits nothing itself; the ApplyChanges call here is what makes this
            // the committing entry point.
            var exchange = NewExchange(exchangeInfo);
            // Aplica los cambios
            Context.ApplyChanges();
            // Retorna
            return exchange;
        }

        /// <summary>
        /// Nuevo Canje
        /// </summary>
        public Exchange NewExchange(ExchangeDto exchangeInfo)
        {
            // Both services are built on this service's Context, so the points log they create is
            // staged alongside the exchange.
            var customerService = new CustomerService(Context);
            var exchangeOptionService = new ExchangeOptionService(Context);

            #region Validaciones
            /*************************************
             * Validacion de Puntos suficientes
             *************************************/
            var exchangePoints = exchangeOptionService.SumPoints(
                    exchangeInfo.ExchangeExchangeOptions.Select(r => r.ExchangeOptionId).ToList());

            // exchangePoints is the total computed by ExchangeOptionService.SumPoints for the
            // selected option ids; the detail lines' Amount values take no part in the balance
            // check.
            var customer = customerService.GetCustomer(exchangeInfo.CustomerId);

            // The balance is the sum of every points log entry, including earlier negative
            // deductions: entries of +500, +300 and -200 give 600, so options costing 700 fail
            // below while options costing exactly 600 pass.
            var customerPoints = customer.PointsLog.Sum(r => r.Points);

            if (customerPoints < exchangePoints)
            {
                throw BusinessRulesCode.CustomerPointsNotEnoughForExchange.NewBusinessException();
            }
            // One timestamp is shared by the deduction log and ExchangeDate, and
            // InvalidateExchange later measures its one-day window from it.
            var exchangeDate = DateTimeOffset.UtcNow;
            #endregion
            // The computed total overwrites any Points value sent by the caller and is negated for
            // the deduction log, so 700 is recorded as -700.
            exchangeInfo.Points = exchangePoints;
            // Le Quita puntos al cliente
            var customerPointsLog = customerService.NewCustomerPoints(
                        exchangeInfo.CustomerId,
                        EventType.DiscountPointsByExchange.Code,
                        EventType.DiscountPointsByExchange.Description,
                        (exchangeInfo.Points * -1), exchangeDate);

            // Crea el canje
            Exchange exchange;
            // Chance articles stay in the detail only when the customer is 18 or older and their
            // non-invalidated chance Amounts total under 40000; otherwise the else branch drops
            // them. This test counts existing chances only, and the chances this exchange would
            // add are checked further down.
            if (GetCustomerAge(customer) >= 18 &&
                customer.CustomerChances.Where(c => !c.InvalidatedDate.HasValue).Sum(c => c.Chance.Amount) < 40000)
            {
                exchange = new Exchange()
                {
                    Id = exchangeInfo.Id,
                    BranchOfficeId = exchangeInfo.BranchOfficeId,
                    CustomerId = exchangeInfo.CustomerId,
                    ExchangeDate = exchangeDate,
                    Detail = exchangeInfo.Detail.Select(r => new ExchangeDetail()
                    {
                        Amount = r.Amount,
                        ArticleId = r.ArticleId,
                        ExchangeExchangeOptionId = r.ExchangeExchangeOptionId,
                    }).ToList(),
                    ExchangeOption = exchangeInfo.ExchangeExchangeOptions.Select(r => new ExchangeExchangeOption()
                    {
                        ExchangeOptionId = r.ExchangeOptionId,
                        Id = r.Id,
                    }).ToList(),
                    PointsLog = customerPointsLog,
                    CustomerCardId = exchangeInfo.CustomerCardId,
                };
            }
            else
            {
                // El canje no incluye los articulos que son oportunidades
                var chances = ViewChance.GetAll().ToList();
                // A detail line survives only if no Chance has its ArticleId: with chances on
                // articles 5 and 9, details for articles 3, 5 and 9 leave only 3, and an empty
                // chance list keeps every line.
                var exchangeDetailWithoutChances = exchangeInfo.Detail.Where(d => chances.All(c => c.ArticleId != d.ArticleId)).ToList();
                exchange = new Exchange()
                {
                    Id = exchangeInfo.Id,
                    BranchOfficeId = exchangeInfo.BranchOfficeId,
                    CustomerId = exchangeInfo.CustomerId,
                    ExchangeDate = exchangeDate,
                    Detail = exchangeDetailWithoutChances.Select(r => new ExchangeDetail()
                    {
                        Amount = r.Amount,
                        ArticleId = r.ArticleId,
                        ExchangeExchangeOptionId = r.ExchangeExchangeOptionId,
                    }).ToList(),
                    ExchangeOption = exchangeInfo.ExchangeExchangeOptions.Select(r => new ExchangeExchangeOption()
                    {
                        ExchangeOptionId = r.ExchangeOptionId,
                        Id = r.Id,
                    }).ToList(),
                    PointsLog = customerPointsLog,
                    CustomerCardId = exchangeInfo.CustomerCardId,
                };
            }
            //Agrega el exchange
            ViewExchange.Add(exchange);
            // Gestionar Oportunidades
            if (GetCustomerAge(customer) >= 18)
            {
                // This repeats the first branch's test, so chances are only created when chance
                // articles were kept in the exchange detail.
                if (customer.CustomerChances.Where(c => !c.InvalidatedDate.HasValue).Sum(c => c.Chance.Amount) < 40000)
                {
                    // Lista de oportunidades validas
                    var chances = ViewChance.GetAll().ToList();

                    if (chances.Any(c => exchangeInfo.Detail.Any(d => c.ArticleId == d.ArticleId)))
                    {
                        // The projected total adds existing active chance Amounts to, for each
                        // detail line, the Amount of the first Chance on that article, or 0. Each
                        // line counts once whatever its own Amount. For example, 39000 plus two
                        // chance lines worth 600 each gives 40200 and throws, while a total of
                        // exactly 40000 is allowed.
                        if (customer.CustomerChances.Where(c => !c.InvalidatedDate.HasValue).Sum(c => c.Chance.Amount) + exchangeInfo.Detail.Sum(d => chances.Where(c => c.ArticleId == d.ArticleId).Select(c => c.Amount).FirstOrDefault()) > 40000)
                        {
                            throw BusinessRulesCode.CustomerHasMaxExchangeChances.NewBusinessException();
                        }

                        // (Pueden existir canjes con articulos que no son oportunidades)
                        var exchangeDetailWithChances = exchangeInfo.Detail.Where(d => chances.Any(c => c.ArticleId == d.ArticleId)).ToList();

                        // One CustomerChance is created per matching detail line; First picks the
                        // same Chance that FirstOrDefault used in the cap sum when several share
                        // an article.
                        foreach (var detail in exchangeDetailWithChances)
                        {
                            var chanceDetail = chances.First(c => c.ArticleId == detail.ArticleId);
                            // AssignedDate uses local DateTime.Today while the exchange date is
                            // UTC. CampaignId is looked up from the GiftType named "Chances" once
                            // per chance, and setting ExchangeId is what lets InvalidateExchange
                            // find these chances later.
                            var newChance = new CustomerChance
                            {
                                CustomerId = exchangeInfo.CustomerId,
                                ArticleId = detail.ArticleId,
                                AssignedDate = DateTime.Today,
                                Chance = chanceDetail,
                                ChanceId = chanceDetail.Id,
                                SaleId = null,
                                CampaignId = ViewGiftTypes.GetFirst(c => c.Name.Equals("Chances")).CampaignId,
                                ExchangeId = exchange.Id,
                                Exchange = exchange
                            };
                            ViewCustomerChance.Add(newChance);
                        }
                    }
                }
            }

            return exchange;
        }

        /// <summary>
        /// Invalida un canje.
        /// </summary>
        /// <param name="exchangeId">El id del canje a invalidar.</param>
        public Exchange InvalidateExchange(int exchangeId, string uidCode, string uidSerie, Guid branchOfficeId)
        {
            // The same instant is used for the one-day window check and as the date of the
            // crediting points log.
            var now = DateTimeOffset.UtcNow;
            var customerService = new CustomerService(Context);

            // Buscar el canje.
            var exchange = ViewExchange.Get(exchangeId);

            // Validar que exista el canje.
            if (exchange == null)
            {
                throw BusinessRulesCode.ExchangeNotValid.NewBusinessException();
            }
            // Validar que el canje sea de la misma sucursal que la de la compra
            var exchangeBranch = exchange.BranchOfficeId;
            if (!exchangeBranch.Equals(branchOfficeId))
            {
                // The caller must supply exactly the branch where the exchange was recorded.
                throw BusinessRulesCode.BranchOfficeNotValid.NewBusinessException();
            }

            // Validar que el canje no haya sido invalidado anteriormente.
            if (exchange.InvalidatedPointsLogId != null)
            {
                // A non-null InvalidatedPointsLogId marks an exchange already reversed.
                throw BusinessRulesCode.InvalidateOfInvalidatedOperation.NewBusinessException();
            }
            // Validar que la operacion no se este invalidando fuera de tiempo
            if ((now - exchange.ExchangeDate) > new TimeSpan(1, 0, 0, 0))
            {
                // The window is one day, from TimeSpan(1, 0, 0, 0): an exchange 23 hours old may
                // be invalidated, while one 25 hours old throws here.
                throw BusinessRulesCode.InvalidatingOperationOutOfDate.NewBusinessException();
            }
            // Validar si es la persona correcta la que quiere invalidar el canje
            if (!exchange.Customer.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) ||
                !exchange.Customer.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase))
            {
                // Both UidCode and UidSerie of the customer's person must match, ignoring case;
                // points are only returned after every check has passed.
                throw BusinessRulesCode.CustomerNotValid.NewBusinessException();
            }

            // Devuelve los puntos del canje al cliente.
            var customerPointsLog = customerService.NewCustomerPoints(
                                                exchange.CustomerId,
                                                EventType.ReturnPointsByExchageInvalidation.Code,
                                                EventType.ReturnPointsByExchageInvalidation.Description,
                                                (exchange.PointsLog.Points * -1), now);
            // Se guarda la operación de devolución de puntos en el exchange
            exchange.InvalidatedPointsLog = customerPointsLog;

            // Se invalidan las oportunidades si se ganaron en el canje.
            var customerChances = ViewCustomerChance.Query(c => c.ExchangeId == exchange.Id);
            // Points were credited above by negating the stored deduction, so -700 becomes +700.
            // Each chance tied to this exchange then gets a local InvalidatedDate, which removes
            // it from the active-chance sums NewExchange uses for the 40000 cap.
            foreach (var customerChance in customerChances)
            {
                customerChance.InvalidatedDate = DateTime.Now;
                ViewCustomerChance.Modify(customerChance);
            }

            // Modifica el exchange
            ViewExchange.Modify(exchange);
            // Aplica los cambios
            Context.ApplyChanges();

            // The crediting log, the chance updates and the modified exchange are committed
            // together by the single ApplyChanges above.
            return exchange;
        }

        /// <summary>
        /// Takes the year difference and subtracts one if this year's birthday has not yet come: a
        /// difference of 18 with the birthday falling tomorrow gives 17, which fails the
        /// 18-or-older test. The calculation uses local DateTime.Today.
        /// </summary>
        private int GetCustomerAge(Customer customer)
        {
            var age = 0;
            var today = DateTime.Today;
            age = today.Year - customer.Person.BirthDate.Year;
            if (customer.Person.BirthDate > DateTime.Today.AddYears(-age)) age--;
            return age;
        }
        
    }
}
