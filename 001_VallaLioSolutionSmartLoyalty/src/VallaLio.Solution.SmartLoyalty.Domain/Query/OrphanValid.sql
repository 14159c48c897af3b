-- Admin.OrphanValid: the franchise articles sold at the points of sale without a matching article, as
-- settled from the Admin application: the article each one stands for, or null when it stands for none.
-- No entity maps it. The product's SQL names it [Admin].[OrphanValid] (Query039, Query040, Query041) and
-- [VallaLio.Solution.SmartLoyalty].[Admin].[OrphanValid] (SaleService's INSERT, positional VALUES in
-- this column order); on MariaDB it is the table OrphanValid of the library's database.
-- FranchiseGroupId is a Guid, in the same column type as the Guid columns of the entity tables.
CREATE TABLE OrphanValid (
    FranchiseGroupId char(36) CHARACTER SET ascii COLLATE ascii_general_ci NOT NULL,
    FranchiseArticleId int NOT NULL,
    SmartLoyaltyArticleId int NULL,
    PRIMARY KEY (FranchiseGroupId, FranchiseArticleId)
);
