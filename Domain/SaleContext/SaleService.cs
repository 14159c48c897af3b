/*
 * Records point-of-sale sales for a loyalty scheme and works out what follows from each one:
 * points earned, pending records for cardholders who are not yet registered, gifts won,
 * invalidations and fixes to orphan articles. AddSale calls NewSale, which checks the customer and
 * card, drops unknown promotion lines, adds up product and promotion points, and stages the sale
 * with its points log; AddSale then saves the sale, runs a command and reloads it. A sale without
 * a customer hangs off a pending-affiliate record until LinkSalePendings moves it and its points
 * onto the customer. Every helper service is built on this service's own Context, so the changes
 * they stage are saved together by whichever ApplyChanges call comes next. GetSaleGift and
 * InvalidateSale apply the gift rules once a sale exists.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Linq;

using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;

using VallaLio.Solution.SmartLoyalty.Domain.CampaignContext;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.SaleContext
{
    /// <summary>
    /// Servicio de consultas y operaciones para las ventas.
    /// </summary>
    internal class SaleService : DomainService
    {
        #region Constructor
        public SaleService(IDataContext context)
            : base(context)
        {
        }
        #endregion

        #region Views
        /// <summary>
        /// Vista sobre las ventas.
        /// </summary>
        private IDataView<Sale, int> ViewSale
        {
            // Each view property asks the context for its view on every access; nothing is cached
            // in this class. ViewSale is used by the queries, LinkSalePendings, AddSale and
            // InvalidateSale.
            get { return Context.GetView<Sale, int>(); }
        }

        /// <summary>
        /// Vista sobre las ventas pendientes de afiliado.
        /// </summary>
        private IDataView<SalePendingAffiliate, int> ViewSalePendingAffiliate
        {
            // Only EvalPendingAffiliate uses this view, to find pending records by card number.
            get { return Context.GetView<SalePendingAffiliate, int>(); }
        }

        /// <summary>
        /// Vista sobre los productos.
        /// </summary>
        private IDataView<Product, int> ViewProduct
        {
            // Only SumPointsProduct uses this view, to read product points.
            get { return Context.GetView<Product, int>(); }
        }

        /// <summary>
        /// Vista sobre los clientes.
        /// </summary>
        private IDataView<Customer, Guid> ViewCustomer
        {
            // Only CustomerWinsSecondaryGift uses this view, to attach a secondary gift to the
            // customer.
            get { return Context.GetView<Customer, Guid>(); }
        }

        /// <summary>
        /// Vista sobre las promociones.
        /// </summary>
        private IDataView<Promotion, int> ViewPromotion
        {
            // NewSale uses this view to check that a promotion exists, and SumPointsPromotion uses
            // it to read promotion points.
            get { return Context.GetView<Promotion, int>(); }
        }

        /// <summary>
        /// Vista sobre los secondary gifts.
        /// </summary>
        private IDataView<SecondaryGift, int> SecondaryGiftView
        {
            // Only CustomerWinsSecondaryGift reads secondary gifts through this view.
            get { return Context.GetView<SecondaryGift, int>(); }
        }

        /// <summary>
        /// Vista sobre las promociones de clientes.
        /// </summary>
        private IDataView<CustomerPromotion, int> CustomerPromotionView
        {
            // InvalidateSale stages its deactivated and unlinked customer promotions through this
            // view.
            get { return Context.GetView<CustomerPromotion, int>(); }
        }

        /// <summary>
        /// Vista sobre los chances de clientes.
        /// </summary>
        private IDataView<CustomerChance, int> CustomerChanceView
        {
            // InvalidateSale stages invalidated customer chances through this view.
            get { return Context.GetView<CustomerChance, int>(); }
        }

        /// <summary>
        /// Vista sobre los regalos.
        /// </summary>
        private IDataView<Gift, int> GiftView
        {
            // InvalidateSale stages invalidated promotion, chance and generic gifts through this
            // view.
            get { return Context.GetView<Gift, int>(); }
        }
        #endregion
        
        #region Querys
        /// <summary>
        /// Devuelve todas las ventas aplicando paginado
        /// principal del servicio.
        /// </summary>
        /// <param name="pageIndex">Índice de página.</param>
        /// <param name="pageSize">Cantidad de elementos a devolver.</param>
        /// <param name="sortInfo">Información de ordenamiento.</param>
        /// <param name="filterInfo">Información de filtrado.</param>
        /// <returns></returns>
        public IEnumerable<Sale> QuerySale(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, ICollection<FilterInfo> filterInfo)
        {
            // sortInfo is enumerated without a null check, so it must not be null; filterInfo may
            // be null. Only entries whose Field is "SaleDate", in any casing, become orderings.
            // Other fields are skipped without error, so the view may receive an empty sorting
            // array.
            var sorting = new List<IOrderByExpression<Sale>>();
            foreach (SortInfo s in sortInfo)
            {
                if (s.Field.Equals("SaleDate", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    sorting.Add(new OrderByExpression<Sale, DateTimeOffset>(x => x.SaleDate, s.Direction));
                }
            }

            // Se planifican las especificaciones a partir de los campos que sirven de filtro en la consulta.
            return ViewSale.Query(
                pageIndex,
                pageSize,
                sorting.ToArray(),
                GetSaleSpecification(filterInfo)
                );
        }
        #endregion

        #region Actions
        /// <summary>
        /// Vincula los elementos de las ventas pendientes al cliente
        /// que ejecutó la query.
        /// </summary>
        /// <param name="customer">Cliente que ejecutó la query.</param>
        /// <param name="customerSvc">Servicio de clientes.</param>
        public void LinkSalePendings(Customer customer, CustomerService customerSvc)
        {
            IQueryable<Sale> sales;
            CustomerPointsLog customerPointsLog;

            // Any exception inside, including one thrown by customerSvc, is rethrown as the
            // LinkSalePendigFail business exception that carries only the original message text.
            try
            {
                // The query picks sales that have no customer yet and whose pending card record
                // holds this customer's uid code and serie, ignoring case. Sales already linked
                // are not matched again.
                sales = ViewSale.Query(c => c.CustomerId.HasValue == false && c.SalePendingAffiliate != null && c.SalePendingAffiliate.CardPendingAffiliate.CustomerUidCode.Equals(customer.Person.UidCode, StringComparison.InvariantCultureIgnoreCase) && c.SalePendingAffiliate.CardPendingAffiliate.CustomerUidSerie.Equals(customer.Person.UidSerie, StringComparison.InvariantCultureIgnoreCase));

                foreach (var item in sales)
                {
                    // The card id comes from the pending card record, so the linked sale points at
                    // the card that was registered as pending for this customer.
                    item.CustomerCardId = item.SalePendingAffiliate.CardPendingAffiliate.CustomerCardId;
                    item.CustomerId = customer.Id;
                    // Earned points are logged at the sale's own date, not at the time of linking.
                    // The amount is the one stored on the pending record when the sale was made.
                    item.PointsLog = customerSvc.NewCustomerPoints(
                        customer.Id,
                        CodeConst.EventType.EarnPointsByBuying.Code,
                        CodeConst.EventType.EarnPointsByBuying.Description,
                        item.SalePendingAffiliate.Points,
                        item.SaleDate);

                    // A pending sale that was invalidated before linking gets a second, negated
                    // log at its invalidation date. The customer's net gain from it is then zero;
                    // for example, 30 earned plus -30 removed.
                    if (item.SalePendingAffiliate.InvalidatedDate.HasValue)
                    {
                        customerPointsLog = customerSvc.NewCustomerPoints(
                            customer.Id,
                            CodeConst.EventType.RemovePointsBySaleInvalidation.Code,
                            CodeConst.EventType.RemovePointsBySaleInvalidation.Description,
                            item.SalePendingAffiliate.Points * -1,
                            item.SalePendingAffiliate.InvalidatedDate);

                        item.InvalidatedPointsLog = customerPointsLog;
                    }

                    // Changes are only staged on the view. This method calls no ApplyChanges, so
                    // nothing is stored until a later save on the same context.
                    ViewSale.Modify(item);
                }
            }
            catch (Exception e)
            {
                throw BusinessRulesCode.LinkSalePendigFail.NewBusinessException(e.Message);
            }
        }

        /// <summary>
        /// Grabación de una venta.
        /// </summary>
        /// <param name="saleInfo">Información de la venta.</param>
        /// <returns>Entidad de venta creada.</returns>
        public Sale AddSale(SaleAddDto saleInfo)
        {
            // NewSale validates the input and stages the sale, its points log and any pending
            // record. Nothing is written to the database yet.
            var s = NewSale(saleInfo);
            // Saving here gives the sale its ID. It must come before the command and the reload
            // below, which work on stored rows.
            Context.ApplyChanges(false); // Con el cambio tengo ID...
            // NewSale may have filled CustomerCardId from a card number, so this branch also
            // covers sales that arrived with only a card number and a known card.
            if (saleInfo.CustomerId.HasValue && saleInfo.CustomerCardId.HasValue)
            {
                // Query047 runs as a command with the customer id, and only after the sale row
                // exists.
                Context.ExecuteCommand<Query.Query047>(saleInfo.CustomerId);
            }
            // The reload refreshes s from the store, so the caller sees values written by the save
            // and the command instead of the staged copy.
            ViewSale.Reload(ref s, true);
            return s;
        }

        /// <summary>
        /// Grabación de una venta, utilizado dentro del servicio.
        /// </summary>
        /// <param name="saleInfo">Información de la venta.</param>
        /// <returns>Entidad de venta creada.</returns>
        public Sale NewSale(SaleAddDto saleInfo)
        {
            // pending stays null when the sale has a customer. Otherwise it receives the new
            // pending-affiliate record built from the uid and card number.
            SalePendingAffiliate pending = null;

            CustomerService customerSvc = new CustomerService(Context);

            // With a customer id, a card id that is given must exist and belong to that customer.
            // Without a card id, a card number is optional and is only checked when it matches a
            // known card.
            if (saleInfo.CustomerId.HasValue)
            {
                if (saleInfo.CustomerCardId.HasValue)
                {
                    CustomerCard card = customerSvc.GetCustomerCard(saleInfo.CustomerCardId.Value);

                    if (card == null)
                    {
                        throw BusinessRulesCode.CardNotExists.NewBusinessException();
                    }

                    // The card's owner is compared with the nullable customer id. A card that
                    // belongs to another customer raises CustomerIdAndCardNumberNotCompatible.
                    if (!card.CustomerId.Equals(saleInfo.CustomerId))
                    {
                        throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
                    }
                }
                else
                {
                    // A card number that matches no card is accepted here without error, and the
                    // sale keeps a null CustomerCardId.
                    if (!string.IsNullOrWhiteSpace(saleInfo.CardNumber))
                    {
                        var customerCard = customerSvc.GetCustomerCard(saleInfo.CardNumber);
                        if (customerCard != null)
                        {
                            if (!customerCard.CustomerId.Equals(saleInfo.CustomerId))
                            {
                                throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
                            }

                            // Writing the id back into saleInfo lets the Sale built below, and
                            // AddSale's later check, see the resolved card.
                            saleInfo.CustomerCardId = customerCard.Id;
                        }
                    }
                }
            }

            // Promotion lines whose promotion does not exist are marked with PromotionId 0 and
            // collected by their line Id. They are removed in a second loop, because the
            // collection cannot change while it is enumerated.
            List<Guid> unknownPromotionIds = new List<Guid>();
            foreach (var promoItem in saleInfo.SalePromotions)
            {
                if (ViewPromotion.Get(promoItem.PromotionId) == null)
                {
                    promoItem.PromotionId = 0;
                    unknownPromotionIds.Add(promoItem.Id);
                }
            }

            // Detail lines that point at a dropped promotion line lose that link, so the product
            // sum below counts them as ordinary articles.
            foreach (Guid id in unknownPromotionIds)
            {
                foreach (SaleDetailDto detail in saleInfo.Detail)
                {
                    if (detail.SalePromotionId != null && detail.SalePromotionId.Equals(id))
                    {
                        detail.SalePromotionId = null;
                    }
                }

                // Each collected id came from this collection, so First finds the line to remove.
                var salePromotion = saleInfo.SalePromotions.First(r => r.Id.Equals(id));
                saleInfo.SalePromotions.Remove(salePromotion);
            }

            // Product points count only detail lines that have an article and no promotion link,
            // so articles sold inside a promotion earn through the promotion instead. For example,
            // lines of article 5 with Amount 2 and 1, at 10 points, add 30.
            int pointsSum = SumPointsProduct((from r in saleInfo.Detail
                                              where (r.SalePromotionId.HasValue == false) && (r.ArticleId.HasValue == true)
                                              select new ForSumPoints { Amount = r.Amount, Id = r.ArticleId.Value }).ToList());

            // Promotion lines are grouped by promotion id, and each group's size becomes its
            // amount. For example, three lines of promotion 7 worth 15 points add 45 to the
            // product total.
            pointsSum = pointsSum + SumPointsPromotion((from r in saleInfo.SalePromotions
                                                        group r by r.PromotionId into s
                                                        select new ForSumPoints { Amount = s.Count(), Id = s.Key }).ToList());

            saleInfo.Points = pointsSum;

            // The same UTC instant serves as the sale date and as the date of the earn-points log.
            var saleDate = DateTimeOffset.UtcNow;

            if (!saleInfo.CustomerId.HasValue)
            {
                // Without a customer, the sale needs a uid code, a uid serie and a valid card
                // number that already has a pending card record. Any card id that was sent is
                // cleared.
                pending = NewSalePending(saleInfo.CustomerUidCode, saleInfo.CustomerUidSerie, saleInfo.CardNumber, saleInfo.Points);
                saleInfo.CustomerCardId = null;
            }
            CustomerPointsLog pointsLog = null;

            // Only sales with a customer get a points log now. Pending sales keep their points on
            // the pending record until LinkSalePendings logs them.
            if (saleInfo.CustomerId.HasValue)
            {
                pointsLog = customerSvc.NewCustomerPoints(
                saleInfo.CustomerId.Value,
                CodeConst.EventType.EarnPointsByBuying.Code,
                CodeConst.EventType.EarnPointsByBuying.Description,
                saleInfo.Points,
                saleDate);
            }

            // The entity is built from the cleaned DTO, so dropped promotion lines and the detail
            // links to them never reach the database.
            Sale sale = new Sale
            {
                BranchOfficeId = saleInfo.BranchOfficeId,
                CustomerCardId = saleInfo.CustomerCardId,
                CustomerId = saleInfo.CustomerId,
                Delivery = saleInfo.Delivery,
                PaymentTypeCode = saleInfo.PaymentTypeCode,
                SaleDate = saleDate,
                SalePendingAffiliate = pending,
                Detail = (from p in saleInfo.Detail // DTO
                          select new SaleDetail
                          {
                              Amount = p.Amount,
                              PosArticleRef = p.PosArticleRef,
                              ArticleId = p.ArticleId,
                              SalePromotionId = p.SalePromotionId
                          }).ToList(),
                SalePromotions = (from p in saleInfo.SalePromotions // DTO
                                  select new SalePromotion
                                  {
                                      // Promotion lines keep the Id the client sent, and
                                      // SaleDetail.SalePromotionId refers to that same Id.
                                      PromotionId = p.PromotionId,
                                      Id = p.Id
                                  }).ToList(),
                PointsLog = pointsLog
            };

            ViewSale.Add(sale);

            // For a customer sale that has promotion lines, the customer's own promotions whose
            // PromotionId appears among those lines are tied to this sale.
            if (sale.CustomerId.HasValue
                && sale.SalePromotions != null
                && sale.SalePromotions.Any())
            {
                // Control de CustomerPromotions

                var customerPromotions = customerSvc.GetCustomerPromotionsByCustomerId(sale.CustomerId.Value).ToList();

                // Matching uses PromotionId only. Several customer promotions with the same id are
                // all linked.
                var appliedCustomerPromotions = customerPromotions.Where(cp => sale.SalePromotions.Any(sp => sp.PromotionId == cp.PromotionId)).ToList();

                if (!appliedCustomerPromotions.Any())
                {
                    // Returning here gives the same result as falling through with nothing to
                    // link.
                    return sale;
                }

                foreach (CustomerPromotion customerPromotion in appliedCustomerPromotions)
                {
                    // Both the navigation property and the foreign key are set before the customer
                    // promotion is staged as modified.
                    customerPromotion.Sale = sale;
                    customerPromotion.SaleId = sale.Id;

                    customerSvc.ModifyCustomerPromotion(customerPromotion);
                }
            }

            return sale;
        }

        /// <summary>
        /// Genera un regalo a entregar.
        /// </summary>
        /// <param name="id">Identificador de venta.</param>
        /// <returns>Resultado del cálculo de regalo.</returns>
        public SaleGiftDto GetSaleGift(int id)
        {
            // The result starts with no Result code. Paths that find no available gift leave it
            // that way and still return the object.
            var result = new SaleGiftDto();

            /***************************START CHECK DATE RANGE /**************************************/

            // Verifico si la fecha corresponde a la fecha de vigencia de la promoción.

            if (DateTime.UtcNow.AddHours(-3) <= new DateTime(2016, 5, 9))
            {
                // Both bounds of the fixed window are excluded. At or before the first bound, or
                // at or after the second, the method returns null before it looks up the sale. The
                // bounds are compared with UTC shifted back three hours.
                return null;
            }

            if (DateTime.UtcNow.AddHours(-3) >= new DateTime(2016, 6, 27))
            {
                return null;
            }

            /***************************END CHECK DATE RANGE /**************************************/

            var sale = ViewSale.Get(id);

            // A missing sale raises SaleNotValid. A sale without a customer gets the
            // IsPendingCustomer code instead of a gift.
            if (sale == null)
            {
                throw BusinessRulesCode.SaleNotValid.NewBusinessException();
            }

            /***************************START ISPENDING CUSTOMER /**************************************/

            if (sale.CustomerId.HasValue)
            {
                /***************************END ISPENDING CUSTOMER /**************************************/

                /***************************START CUSTOMER AGE LIMIT /**************************************/

                // Verificación del rango de edad del cliente
                int customerAge = GetSaleCustomerAge(sale);

                // Customers younger than 18 get null as the whole result, the same as calls
                // outside the date window.
                if (customerAge >= 18)
                {
                    /***************************END CUSTOMER AGE LIMIT /**************************************/

                    /***************************START PRODUCT WEIGHT /**************************************/

                    var productSvc = new ProductService(Context);

                    var campaignSvc = new CampaignService(Context);

                    // Only the first detail line with an article is checked. A sale whose lines
                    // have no article gets NotConsumeProducts.
                    var detail = sale.Detail.FirstOrDefault(sp => sp.ArticleId.HasValue);

                    if (detail != null)
                    {
                        int articleId = detail.ArticleId.Value;

                        var product = productSvc.GetProduct(articleId);

                        // A product weight of zero grams also gives NotConsumeProducts. Only a
                        // weight other than zero lets the gift draw go ahead.
                        if (product.WeightGrams != 0)
                        {
                            /***************************END PRODUCT WEIGHT /**************************************/

                            /***************************START SALE QUANTITY /**************************************/

                            // Verificar si el cliente inscripto en una sola app está participando en la promoción.
                            // Si participa se le da directamente la posibilidad de ganar una promoción/chance.
                            // Si no participa, pero está activo los SG se fija si hay alguno dentro de su alcance
                            // y lo compara con alguno de los participantes de esos SG.
                            // Si alguno de esos participantes ya obtuvo un premio de promoción, 
                            // pasa inmediatamente a ser candidato a un SG de la institución 
                            // con la que está inscripto; de lo contrario se le da la posibilidad 
                            // de la participación en una promoción directamente.

                            int salesQuantity = Context.ExecuteQuery<Query.Result045, Query.Query045>(sale.Customer.Id.ToString()).First().SalesQuantity;

                            // SalesQuantity is read from the first row Query045 returns for the
                            // customer. A value of exactly one tries the secondary-gift path; any
                            // other count goes straight to a promotion gift.
                            if (salesQuantity == 1)
                            {
                                CanWinSecondaryGift(sale, campaignSvc, result);
                            }
                            else
                            {
                                CustomerWinsPromotion(campaignSvc, sale, result);
                            }

                            /***************************END SALE QUANTITY /**************************************/
                        }
                        else
                        {
                            result.Result = CodeConst.GiftResultTypeTable.NotConsumeProducts.Code;
                        }
                    }
                    else
                    {
                        result.Result = CodeConst.GiftResultTypeTable.NotConsumeProducts.Code;
                    }
                    /***************************END PRODUCT WEIGHT /**************************************/
                }
                else
                {
                    result = null;
                }
            }
            else
            {
                result.Result = CodeConst.GiftResultTypeTable.IsPendingCustomer.Code;
            }
            /***************************END ISPENDING CUSTOMER /**************************************/

            return result;
        }

        /// <summary>
        /// Invalidación de una venta.
        /// </summary>
        /// <param name="saleId">Identificador de la venta.</param>
        /// <param name="uidCode">Código de uid.</param>
        /// <param name="uidSerie">Serie de uid.</param>
        /// <param name="branchOfficeId">Identificador de la sucursal.</param>
        /// <returns>Venta completa.</returns>
        public Sale InvalidateSale(int saleId, string uidCode, string uidSerie, Guid branchOfficeId)
        {
            // One timestamp serves both for the one-day window check and as the date of the
            // removal log.
            var invalidateDate = DateTimeOffset.UtcNow;
            var customerSvc = new CustomerService(Context);
            var sale = ViewSale.Get(saleId);

            if (sale == null)
            {
                throw BusinessRulesCode.SaleNotValid.NewBusinessException();
            }

            // A sale can only be invalidated from the branch office that recorded it.
            if (!sale.BranchOfficeId.Equals(branchOfficeId))
            {
                throw BusinessRulesCode.BranchOfficeNotValid.NewBusinessException();
            }

            // A set InvalidatedPointsLogId marks a customer sale that was already invalidated, so
            // a second invalidation is refused.
            if (sale.InvalidatedPointsLogId != null)
            {
                throw BusinessRulesCode.InvalidateOfInvalidatedOperation.NewBusinessException();
            }

            // The window is one day from the sale date, and exactly 24 hours is still allowed. A
            // sale made 23 hours ago can be invalidated; one made 25 hours ago raises
            // InvalidatingOperationOutOfDate.
            if (invalidateDate - sale.SaleDate > new TimeSpan(1, 0, 0, 0))
            {
                throw BusinessRulesCode.InvalidatingOperationOutOfDate.NewBusinessException();
            }

            if (sale.CustomerId != null)
            {
                // The caller must present the uid code and serie of the sale's person, compared
                // ignoring case.
                if (!sale.Customer.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) || !sale.Customer.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw BusinessRulesCode.CustomerNotValid.NewBusinessException();
                }

                // An empty points history raises CustomerPointsNotEnoughForInvalidateSale before
                // any balance is worked out.
                var pointsLogs = customerSvc.GetCustomerPointsLog(sale.CustomerId.Value).ToList();
                if (!pointsLogs.Any())
                {
                    throw BusinessRulesCode.CustomerPointsNotEnoughForInvalidateSale.NewBusinessException();
                }

                // The balance is the sum of every log entry for the customer, earnings and
                // removals alike. A balance of 40 against a sale worth 50 is refused; against a
                // sale worth 30 it leaves 10.
                var customerPoints = pointsLogs.Sum(cpl => cpl.Points);

                if (customerPoints - sale.PointsLog.Points < 0)
                {
                    throw BusinessRulesCode.CustomerPointsNotEnoughForInvalidateSale.NewBusinessException();
                }

                // The removal log negates the sale's original points log, so the balance goes back
                // to what it was without the sale.
                var customerPointsLog = customerSvc.NewCustomerPoints(
                    sale.CustomerId.Value,
                    CodeConst.EventType.RemovePointsBySaleInvalidation.Code,
                    CodeConst.EventType.RemovePointsBySaleInvalidation.Description,
                    sale.PointsLog.Points * -1,
                    invalidateDate);

                sale.InvalidatedPointsLog = customerPointsLog;
            }
            else
            {
                // For a pending sale, the uid is checked against the pending card record, and only
                // the pending record's InvalidatedDate is set. No points log exists yet;
                // LinkSalePendings later turns that date into a removal log.
                if (!sale.SalePendingAffiliate.CardPendingAffiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) || !sale.SalePendingAffiliate.CardPendingAffiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw BusinessRulesCode.CustomerNotValid.NewBusinessException();
                }

                sale.SalePendingAffiliate.InvalidatedDate = invalidateDate;
            }

            if (sale.CustomerId != null)
            {
                /// Se invalida el regalo por venta.

                var campaignSvc = new CampaignService(Context);
                // Gift handling and the secondary-gift check below apply only to sales with a
                // customer.
                var gift = campaignSvc.GetGiftBySale(sale.Id);

                if (gift != null)
                {
                    // A promotion gift whose customer promotion has already been used on a sale
                    // blocks the invalidation. Otherwise the gift is invalidated, its customer
                    // promotion is deactivated, and the customer promotions tied to this sale are
                    // released.
                    var promotionGift = gift as PromotionGift;
                    if (promotionGift != null)
                    {
                        /// Se controla si el cliente no consumió todavía
                        /// su regalo asociado (también con sus correspondientes
                        /// promociones).
                        if (promotionGift.CustomerPromotion.SaleId != null)
                        {
                            /// Como el cliente consumió el regalo, no se invalida.
                            throw BusinessRulesCode.CustomerConsumedPromotion.NewBusinessException();
                        }

                        /// Se puede invalidar el regalo...
                        promotionGift.InvalidatedDate = DateTime.UtcNow;

                        GiftView.Modify(promotionGift);

                        // The nullable id is turned into an int through its string form before the
                        // lookup.
                        var customerPromo = customerSvc.GetCustomerPromotionById(int.Parse(promotionGift.CustomerPromotionId.ToString()));

                        if (customerPromo != null)
                        {
                            customerPromo.DeactivatedDate = DateTime.UtcNow;
                            CustomerPromotionView.Modify(customerPromo);
                        }

                        /// Si tuvo promociones lo desasocio ya que igual voy a invalidar
                        /// las promociones que haya generado en el registro de venta.
                        if (sale.SalePromotions != null && sale.SalePromotions.Any())
                        {
                            // ToList takes a snapshot of the sale's promotion lines before the
                            // loop stages changes.
                            foreach (SalePromotion promoItem in sale.SalePromotions.ToList())
                            {
                                // Customer promotions tied to this sale through each promotion
                                // line get their SaleId cleared, so they no longer point at the
                                // invalidated sale.
                                var customerPromotions = customerSvc.GetCustomerPromotionsBySaleCustomerPromotion(
                                    sale.CustomerId.Value,
                                    promoItem.PromotionId,
                                    promoItem.SaleId);

                                foreach (CustomerPromotion customerPromotion in customerPromotions)
                                {
                                    customerPromotion.SaleId = null;
                                    CustomerPromotionView.Modify(customerPromotion);
                                }
                            }
                        }
                    }

                    // A chance gift is invalidated together with its customer chance. Unlike a
                    // promotion gift, no condition blocks it.
                    var chanceGift = gift as ChanceGift;
                    if (chanceGift != null)
                    {
                        /// Se puede invalidar el regalo...
                        chanceGift.InvalidatedDate = DateTime.UtcNow;

                        GiftView.Modify(chanceGift);

                        var customerChance = customerSvc.GetCustomerChanceById(int.Parse(chanceGift.CustomerChanceId.ToString()));

                        if (customerChance != null)
                        {
                            customerChance.InvalidatedDate = DateTime.UtcNow;
                            CustomerChanceView.Modify(customerChance);
                        }
                    }

                    // The gift's InvalidatedDate is set here whatever its concrete type, so a gift
                    // that is neither kind is still invalidated.
                    gift.InvalidatedDate = DateTime.UtcNow;

                    GiftView.Modify(gift);
                }

                /// Se chequea si la venta era el ticket que le daba opción al Secondary Gift.
                var secGift = customerSvc.GetSecondaryGiftByCustomerAndSale(
                    sale.CustomerId.Value,
                    sale.Id);

                /// Si existe un SG que se obtuvo con esa venta, entonces
                /// la operación de invalidación debe ser rechazada.
                if (secGift != null)
                {
                    // The refusal comes after the gift changes are staged but before
                    // ViewSale.Modify and ApplyChanges. This method therefore saves none of them,
                    // although they remain staged in the shared context.
                    throw BusinessRulesCode.CustomerobtainedSecondaryGift.NewBusinessException();
                }
            }

            ViewSale.Modify(sale);
            // A single save stores the sale, the new removal log and every gift, promotion and
            // chance change staged above.
            Context.ApplyChanges(false);

            return sale;
        }

        /// <summary>
        /// Obtención de ventas huérfanas (controlando ya todas las que fueron arregladas en Admin.)
        /// </summary>
        /// <returns>Listado de ventas huérfanas.</returns>
        public IEnumerable<OrphanDto> QueryOrphan()
        {
            // ToArray runs Query039 at once, so the caller receives rows already read.
            return Context.ExecuteQuery<OrphanDto, Domain.Query.Query039>().ToArray();
        }

        /// <summary>
        /// Actualiza los artículos huérfanos con los corregidos desde la aplicación de Admin.
        /// </summary>
        /// <returns>True si pudo actualizar.</returns>
        public bool OrphanArticleUpdate()
        {
            // Returns the first boolean Query040 yields, or false when it yields no row.
            return Context.ExecuteQuery<bool, Query.Query040>().FirstOrDefault();
        }

        /// <summary>
        /// Obtención de un objeto huérfano aun no patcheado.
        /// </summary>
        /// <param name="franchiseGroupId">Identificador del grupo de franquicia.</param>
        /// <param name="franchiseArticleId">Identificador del artículo de la franquicia.</param>
        /// <returns>ID de objeto huérfano.</returns>
        public OrphanPatchedDto GetOrphan(Guid franchiseGroupId, int franchiseArticleId)
        {
            // Returns null when Query041 finds no record for the franchise group and article pair.
            return Context.ExecuteQuery<OrphanPatchedDto, Domain.Query.Query041>(franchiseGroupId, franchiseArticleId).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the pair is already recorded. Otherwise it inserts the pair and
        /// returns the row as read back after the insert.
        /// </summary>
        public OrphanPatchedDto AddOrphanPatched(OrphanPatchedDto orphanPatchedInfo)
        {
            var result = NewOrphanPatched(orphanPatchedInfo);

            Context.ApplyChanges(false);

            return result;
        }

        /// <summary>
        /// Cantidad de ventas de una promoción realizadas dentro de su vigencia.
        /// </summary>
        /// <param name="promotionId">Identificador de la promoción.</param>
        /// <returns>Cantidad de ventas.</returns>
        public int GetCountSalePromotion(int promotionId)
        {
            // The promotion id is passed as a typed SQL parameter rather than placed in the query
            // text.
            var parameters = new object[]
            {
                new SqlParameter
                {
                    ParameterName = "@promotionId",
                    Value = promotionId,
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };

            // The joins produce one row per promotion line, so a sale that holds the promotion
            // twice counts twice. BETWEEN includes both validity bounds.
            return Context.ExecuteQuery<int>(" SELECT COUNT([Sml].Sale.Id) FROM [Sml].Sale  INNER JOIN [Sml].SalePromotion ON [Sml].Sale.Id = [Sml].SalePromotion.SaleId  INNER JOIN [Sml].Promotion ON [Sml].SalePromotion.PromotionId = [Sml].Promotion.Id  WHERE ([Sml].SalePromotion.PromotionId = @promotionId)  AND ([Sml].Sale.SaleDate BETWEEN [Sml].Promotion.ValidSinceDate AND [Sml].Promotion.ValidToDate)", parameters).SingleOrDefault();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Genera una especificación mixta entre otras especificaciones
        /// a partir de un array de parámetros indeterminado y una
        /// operación lógica por defecto (and), que será aplicada sobre
        /// todas las especificaciones.
        /// </summary>
        /// <param name="filterInfo"></param>
        /// <returns></returns>
        private static Specification<Sale> GetSaleSpecification(IEnumerable<FilterInfo> filterInfo)
        {
            // Starting from a true specification means that a null or empty filter list, or one
            // with only unknown names, matches every sale.
            var saleSpecification = new TrueSpecification<Sale>() as Specification<Sale>;

            if (filterInfo == null)
            {
                return saleSpecification;
            }

            //Filtros para reportes
            foreach (FilterInfo item in filterInfo)
            {
                // Recognised filters are combined with AND. Names are matched ignoring case, and
                // unknown names are skipped.
                if (item.Spec.Equals("SaleDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    saleSpecification &= SpecSaleBySaleDate(item.Value);
                }

                if (item.Spec.Equals("SaleCustomerUid", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The value must hold "code,serie". Splitting into at most two parts keeps any
                    // further commas inside the serie, and a value without a comma fails when
                    // splitValue[1] is read.
                    string[] splitValue = item.Value.Split(new[] { ',' }, 2);
                    saleSpecification &= SpecSaleBySaleCustomerUid(splitValue[0], splitValue[1]);
                }

                if (item.Spec.Equals("SaleCustomerUidPromoId", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The value needs five comma-separated parts in this order: uid code, uid
                    // serie, promotion id, ticks from, ticks to. The last part keeps any extra
                    // commas.
                    string[] splitValue = item.Value.Split(new[] { ',' }, 5);
                    saleSpecification &= SpecSaleBySaleCustomerUidPromoId(splitValue[0], splitValue[1], splitValue[2], splitValue[3], splitValue[4]);
                }

                if (item.Spec.Equals("SaleByTodaySaleDateCustomerUid", StringComparison.InvariantCultureIgnoreCase))
                {
                    string[] splitValue = item.Value.Split(new[] { ',' }, 2);
                    saleSpecification &= SpecSaleByTodaySaleDateCustomerUid(splitValue[0], splitValue[1]);
                }
            }
            return saleSpecification;
        }

        /// <summary>
        /// Especificación para buscar por punto de venta y fecha de venta
        /// a través de la información enviada de los filtros de la consulta.
        /// </summary>
        /// <param name="value">fecha de venta</param>
        private static Specification<Sale> SpecSaleBySaleDate(string value)
        {
            // The parsed instant opens a 24-hour window that includes its start and excludes its
            // end. A value at midnight selects that calendar day in its own offset.
            var saleDate = DateTimeOffset.Parse(value);
            return new DirectSpecification<Sale>(
                s => s.SaleDate >= saleDate && s.SaleDate < saleDate.AddDays(1));
        }

        /// <summary>
        /// Especificación para buscar por punto de venta y operaciones del día
        /// de un cliente.
        /// </summary>
        /// <param name="uidCode">Uid code</param>
        /// <param name="uidSerie">Uid serie</param>
        private static Specification<Sale> SpecSaleByTodaySaleDateCustomerUid(string uidCode, string uidSerie)
        {
            DateTimeOffset since;
            // The day is taken to start at 09:00 UTC. Before 09:00 UTC the window opens at 09:00
            // of the previous day; from 09:00 on it opens at 09:00 today. At 07:30 it reaches back
            // 22.5 hours, and at 14:00 it reaches back five hours.
            DateTimeOffset dateBarrier = DateTimeOffset.UtcNow.Hour < 9 ? DateTimeOffset.UtcNow.AddDays(-1) : DateTimeOffset.UtcNow;
            since = new DateTimeOffset(dateBarrier.Year, dateBarrier.Month, dateBarrier.Day, 9, 0, 0, 0, dateBarrier.Offset);

            // One branch matches pending sales through the pending card's uid, and the other
            // matches customer sales through the person's uid. Both leave out sales that carry an
            // invalidation points log.
            return new OrSpecification<Sale>(
                           new DirectSpecification<Sale>(
                           s => s.InvalidatedPointsLogId == null
                               && s.CustomerId == null
                               && s.SalePendingAffiliate.CardPendingAffiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                               && s.SalePendingAffiliate.CardPendingAffiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)
                               && s.SaleDate >= since), // Escapando del ternario en el lambda...

                new DirectSpecification<Sale>(
                    s => s.InvalidatedPointsLogId == null
                        && s.CustomerId != null
                        && s.Customer.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                        && s.Customer.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)
                        && s.SaleDate >= since));
        }

        /// <summary>
        /// Especificación para buscar por punto de venta y ventas de un cliente
        /// a través de la información enviada de los filtros de la consulta.
        /// </summary>
        /// <param name="uidCode">Uid code</param>
        /// <param name="uidSerie">Uid serie</param>
        private static Specification<Sale> SpecSaleBySaleCustomerUid(string uidCode, string uidSerie)
        {
            // These are the same two branches as the daily filter, without any date bound.
            return new OrSpecification<Sale>(
                new DirectSpecification<Sale>(
                    s => s.InvalidatedPointsLogId == null
                        && s.CustomerId == null
                        && s.SalePendingAffiliate.CardPendingAffiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                        && s.SalePendingAffiliate.CardPendingAffiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)),

                new DirectSpecification<Sale>(
                    s => s.InvalidatedPointsLogId == null
                        && s.CustomerId != null
                        && s.Customer.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                        && s.Customer.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Especificación para buscar por punto de venta y ventas ganadas
        /// a través de la información enviada de los filtros de la consulta.
        /// </summary>
        /// <param name="uidCode">Uid code</param>
        /// <param name="uidSerie">Uid serie</param>
        /// <param name="promoId">Id de promoción</param>
        /// <param name="ticksFrom">ticks from</param>
        /// <param name="ticksTo">ticks to</param>
        private static Specification<Sale> SpecSaleBySaleCustomerUidPromoId(string uidCode, string uidSerie, string promoId, string ticksFrom, string ticksTo)
        {
            // The ticks are read as DateTime values, and both date bounds are inclusive.
            // long.Parse and int.Parse throw on text that is not a number.
            DateTime dateFrom = new DateTime(long.Parse(ticksFrom));
            DateTime dateTo = new DateTime(long.Parse(ticksTo));
            int promo = int.Parse(promoId);

            return new OrSpecification<Sale>(
                new DirectSpecification<Sale>(
                    s => s.InvalidatedPointsLogId == null
                        && s.CustomerId == null
                        && s.SaleDate >= dateFrom
                        && s.SaleDate <= dateTo
                        && s.SalePromotions.Any(r => r.PromotionId.Equals(promo))
                        && s.SalePendingAffiliate.CardPendingAffiliate.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                        && s.SalePendingAffiliate.CardPendingAffiliate.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)),

                new DirectSpecification<Sale>(
                     s => s.InvalidatedPointsLogId == null
                        && s.CustomerId != null
                        && s.SaleDate >= dateFrom
                        && s.SaleDate <= dateTo
                        && s.SalePromotions.Any(r => r.PromotionId.Equals(promo))
                        && s.Customer.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase)
                        && s.Customer.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Pairs an article or promotion id with the quantity that its points are multiplied by.
        /// </summary>
        internal class ForSumPoints
        {
            public int Id { get; set; }
            public int Amount { get; set; }
        }

        /// <summary>
        /// The query leaves out products with zero or negative points, so their lines add nothing;
        /// ids not found also add nothing. The total is the sum of Amount times Points.
        /// </summary>
        private int SumPointsProduct(ICollection<ForSumPoints> forSum)
        {
            int result = 0;

            var ids = forSum.Select(s => s.Id);

            var points = ViewProduct
                .Query(r => ids.Contains(r.Id) && r.Points > 0)
                .Select(r => new { r.Id, r.Points });

            foreach (var item in forSum)
            {
                // Each input line is looked up on its own, so repeated ids are each counted.
                var p = points.FirstOrDefault(r => r.Id.Equals(item.Id));

                if (p != null)
                {
                    result += item.Amount * p.Points;
                }
            }
            return result;
        }

        private int SumPointsPromotion(ICollection<ForSumPoints> forSum)
        {
            // Mirrors SumPointsProduct for promotions. Ids that are missing, or whose Points are
            // not above zero, add nothing, and the total is the sum of Amount times Points.
            var ids = forSum.Select(s => s.Id);

            var points = ViewPromotion
                .Query(r => ids.Contains(r.Id) && r.Points > 0)
                .Select(r => new { r.Id, r.Points });

            return ( from a in forSum.Select(item => new
            {
                item,
                promo = points.FirstOrDefault(r => r.Id.Equals(item.Id))
            })
            where a.promo != null
            select a.item.Amount * a.promo.Points).Sum();
        }

        private static void CustomerWinsPromotion(Solution.SmartLoyalty.Domain.CampaignContext.CampaignService campaignSvc, Sale sale, SaleGiftDto result)
        {
            // When no unassigned promotion gift is available, the result is left as it was, with
            // no code and no DTO.
            var gift = campaignSvc.GetUnassignedPromotionGift();

            if (gift == null)
            {
                return;
            }

            campaignSvc.AssignGift(gift, sale);

            // AssignedDate falls back to the current UTC time when the customer promotion has no
            // activation date. ObjectContext.GetObjectType maps an Entity Framework proxy type to
            // its entity type, so the name is that of the entity class.
            result.GiftDto = new Service.SaleContext.GiftDto
            {
                AssignedDate = gift.CustomerPromotion.ActivatedDate.GetValueOrDefault(DateTimeOffset.UtcNow),
                CustomerId = gift.CustomerId,
                CustomerPromotionId = gift.CustomerPromotionId,
                InvalidatedDate = gift.InvalidatedDate,
                PromotionGiftType = ObjectContext.GetObjectType(gift.GiftType.GetType()).Name,
                PromotionId = gift.PromotionId,
                SaleId = null // Del otro lado viene null.
            };

            result.Result = CodeConst.GiftResultTypeTable.WonPromotionGift.Code;
        }

        private void CustomerWinsPromotionOrChance(CampaignService campaignSvc, Sale sale, SaleGiftDto result)
        {
            // GetAnyUnassignedGift may return either kind of gift. The concrete type decides which
            // DTO fields and which result code are filled, and null leaves the result unchanged.
            var gift = campaignSvc.GetAnyUnassignedGift(sale);

            if (gift == null)
            {
                return;
            }

            campaignSvc.AssignGift(gift, sale);

            var promotionGift = gift as PromotionGift;

            if (promotionGift != null)
            {
                // Here the type name comes from GetType().ToString(), the full runtime type name,
                // while CustomerWinsPromotion reports the entity name through GetObjectType.
                result.GiftDto = new Service.SaleContext.GiftDto
                {
                    AssignedDate = promotionGift.AssignedDate,
                    CustomerId = gift.CustomerId,
                    CustomerPromotionId = promotionGift.CustomerPromotion.Id,
                    InvalidatedDate = gift.InvalidatedDate,
                    PromotionGiftType = gift.GiftType.GetType().ToString(),
                    PromotionId = promotionGift.PromotionId,
                    SaleId = null // Del otro lado viene null.
                };

                result.Result = CodeConst.GiftResultTypeTable.WonPromotionGift.Code;
            }

            var chanceGift = gift as ChanceGift;

            if (chanceGift != null)
            {
                result.GiftDto = new Service.SaleContext.GiftDto
                {
                    AssignedDate = chanceGift.AssignedDate,
                    CustomerId = gift.CustomerId,
                    CustomerChanceId = chanceGift.CustomerChance.Id,
                    InvalidatedDate = gift.InvalidatedDate,
                    PromotionGiftType = gift.GiftType.GetType().ToString(),
                    ChanceId = chanceGift.Chance.Id,
                    SaleId = null // Del otro lado viene null.
                };

                result.Result = CodeConst.GiftResultTypeTable.WonChanceGift.Code;
            }
        }

        /// <summary>
        /// Rejects a card number whose pending records belong to a different uid, and one that has
        /// a pending sale dated before formDate. It returns quietly when neither applies, including
        /// when no pending record exists.
        /// </summary>
        public void EvalPendingAffiliate(string uidCode, string uidSerie, string customerCardNumber, DateTime formDate)
        {
            if (uidCode == null)
                throw new ArgumentNullException("uidCode");

            if (uidSerie == null)
                throw new ArgumentNullException("uidSerie");

            if (customerCardNumber == null)
                throw new ArgumentNullException("customerCardNumber");

            var pendingQuery = ViewSalePendingAffiliate.Query(r => r.CardNumber.Equals(customerCardNumber, StringComparison.InvariantCultureIgnoreCase));
            if (pendingQuery.Any(r => !r.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) || !r.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw BusinessRulesCode.UidAndCardNumberNotCompatible.NewBusinessException();
            }

            // This check runs only once every pending record for the card matches the given uid.
            if (pendingQuery.Any(r => r.Sale.SaleDate < formDate))
            {
                throw BusinessRulesCode.PosOperationPreviousToForm.NewBusinessException();
            }
        }

        /// <summary>
        /// The checks run in the order serie, code, card, so the first blank value decides which
        /// argument the exception names.
        /// </summary>
        private SalePendingAffiliate NewSalePending(string uidCode, string uidSerie, string cardNumber, int points)
        {
            if (string.IsNullOrWhiteSpace(uidSerie))
            {
                throw new ArgumentNullException("uidSerie");
            }

            if (string.IsNullOrWhiteSpace(uidCode))
            {
                throw new ArgumentNullException("uidCode");
            }

            if (string.IsNullOrWhiteSpace(cardNumber))
            {
                throw new ArgumentNullException("cardNumber");
            }

            // The card number's format is checked before any pending record is looked up.
            if (!SmartLoyalty.Infrastructure.CardValidator.ValidateCard(cardNumber))
            {
                throw BusinessRulesCode.InvalidCardNumber.NewBusinessException();
            }

            // The points stay on the pending record until the sale is linked to a customer.
            return new SalePendingAffiliate
            {
                CardPendingAffiliate = GetPendingAffiliate(uidCode, uidSerie, cardNumber),
                CardNumber = cardNumber,
                CustomerUidCode = uidCode,
                CustomerUidSerie = uidSerie,
                Points = points
            };
        }

        /// <summary>
        /// A pending card record must exist for the number and carry the same uid code and serie. A
        /// missing record raises PendingNotGenerated; a different uid raises
        /// CustomerIdAndCardNumberNotCompatible.
        /// </summary>
        private CardPendingAffiliate GetPendingAffiliate(string uidCode, string uidSerie, string cardNumber)
        {
            if (uidCode == null)
            {
                throw new ArgumentNullException("uidCode");
            }

            if (uidSerie == null)
            {
                throw new ArgumentNullException("uidSerie");
            }

            var cardSvc = new CardService(Context);

            var pending = cardSvc.GetCardPendingAffiliate(cardNumber);

            if (pending == null)
            {
                throw BusinessRulesCode.PendingNotGenerated.NewBusinessException();
            }

            var code = uidCode;
            var serie = uidSerie;
            if (!pending.CustomerUidCode.Equals(code, StringComparison.InvariantCultureIgnoreCase) ||
                !pending.CustomerUidSerie.Equals(serie, StringComparison.InvariantCultureIgnoreCase))
            {
                throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
            }

            return pending;
        }

        /// <summary>
        /// Lookup, insert and read-back are three separate steps, and an existing pair stops early
        /// with null.
        /// </summary>
        private OrphanPatchedDto NewOrphanPatched(OrphanPatchedDto orphanPatchedInfo)
        {
            var result = GetOrphan(orphanPatchedInfo.FranchiseGroupId, orphanPatchedInfo.FranchiseArticleId);

            if (result != null)
            {
                return null;
            }

            // A null SmartLoyaltyArticleId is sent as DBNull, so the third column is stored as
            // NULL.
            var parameters = new object[]
            {
                new SqlParameter
                {
                    ParameterName = "@FG",
                    Value = orphanPatchedInfo.FranchiseGroupId,
                    SqlDbType = System.Data.SqlDbType.UniqueIdentifier
                },
                new SqlParameter
                {
                    ParameterName = "@FAI",
                    Value = orphanPatchedInfo.FranchiseArticleId,
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new SqlParameter
                {
                    ParameterName = "@SLAI",
                    Value = (orphanPatchedInfo.SmartLoyaltyArticleId != null ? (object)orphanPatchedInfo.SmartLoyaltyArticleId.GetValueOrDefault() : System.DBNull.Value),
                    IsNullable = true,
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };

            // The INSERT goes through ExecuteQuery, and its enumerated result is thrown away; the
            // new row is read back through GetOrphan below.
            Context.ExecuteQuery<OrphanPatchedDto>("INSERT INTO [VallaLio.Solution.SmartLoyalty].[Admin].[OrphanValid] VALUES (@FG,@FAI,@SLAI)", parameters).ToList();

            return GetOrphan(orphanPatchedInfo.FranchiseGroupId, orphanPatchedInfo.FranchiseArticleId);
        }

        private void CustomerWinsSecondaryGift(int secondaryGiftId, Sale sale, SaleGiftDto result)
        {
            // The secondary gift and the customer are loaded by id and linked, then saved at once,
            // before the DTO is filled from the gift.
            var secondaryGift = SecondaryGiftView.Get(secondaryGiftId);

            var customer = ViewCustomer.Get(sale.Customer.Id);

            customer.SecondaryGift = secondaryGift;
            ViewCustomer.Modify(customer);
            // This path calls ApplyChanges itself, inside GetSaleGift, which has no save of its
            // own.
            Context.ApplyChanges(false); // Con el cambio tengo ID...

            result.SecondaryGiftDto = new SecondaryGiftDto
            {
                AssignedDate = secondaryGift.AssignedDate,
                CampaignId = secondaryGift.CampaignId,
                CustomerId = secondaryGift.CustomerId,
                GiftWonDate = secondaryGift.GiftWonDate,
                LocationId = secondaryGift.LocationId,
                SaleId = secondaryGift.SaleId
            };

            result.Result = CodeConst.GiftResultTypeTable.WonSecondaryGift.Code;
        }

        /// <summary>
        /// Uses the local DateTime.Today, while GetSaleGift's window uses shifted UTC.
        /// </summary>
        private int GetSaleCustomerAge(Sale sale)
        {
            // Calculate the age.
            int age = 0;

            DateTime today = DateTime.Today;
            // The age is the year difference, minus one if this year's birthday has not come yet.
            // For someone born in August and checked in March of a year 24 later, 24 becomes 23.
            age = today.Year - sale.Customer.Person.BirthDate.Year;

            if (sale.Customer.Person.BirthDate > DateTime.Today.AddYears(-age)) { age--; }

            return age;
        }

        private void CanWinSecondaryGift(Sale sale, CampaignService campaignSvc, SaleGiftDto result)
        {
            // A customer who already holds a secondary gift goes straight to the
            // promotion-or-chance draw.
            if (sale.Customer.SecondaryGift != null)
            {
                /// El cliente fue generado a partir de un sorteo de secondary gift.
                CustomerWinsPromotionOrChance(campaignSvc, sale, result);
                return;
            }

            // Query048 receives the parent location of the branch office address, the sale id and
            // the customer id. A GiftId in its first row names the secondary gift to assign;
            // without one, an ordinary promotion or chance is drawn.
            Query.Result048 resultQuery = Context.ExecuteQuery<Query.Result048, Query.Query048>(sale.BranchOffice.Address.Location.ParentLocationId, sale.Id, sale.Customer.Id).First();

            if (resultQuery.GiftId != null)
            {
                /// El cliente es candidato a sorteo de secondary gift a partir de esta venta.
                CustomerWinsSecondaryGift(resultQuery.GiftId.Value, sale, result);
            }
            else
            {
                /// El cliente se postula por una promoción ordinaria.
                CustomerWinsPromotionOrChance(campaignSvc, sale, result);
            }
        }

        #endregion
    }
}
