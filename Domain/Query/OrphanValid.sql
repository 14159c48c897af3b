-- Admin.OrphanValid: the franchise articles sold at the points of sale without a matching article, as
-- settled from the Admin application: the article each one stands for, or null when it stands for none.
CREATE TABLE OrphanValid (
    FranchiseGroupId char(36) CHARACTER SET ascii COLLATE ascii_general_ci NOT NULL,
    FranchiseArticleId int NOT NULL,
    SmartLoyaltyArticleId int NULL,
    PRIMARY KEY (FranchiseGroupId, FranchiseArticleId)
);
