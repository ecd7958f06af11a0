-- The backend database (MariaDB): the Branch table and the procedures that SPs calls.
CREATE TABLE IF NOT EXISTS Branch (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    ParentId INT NOT NULL,
    Depth INT NOT NULL,
    DeptCode VARCHAR(50) NOT NULL
);

-- The parameters hide the columns of the same name, so the columns are qualified.
CREATE OR REPLACE PROCEDURE P_Branch_GetMaxBranchDeptCode(IN Depth INT, IN ParentID INT)
    SELECT MAX(b.DeptCode) FROM Branch b WHERE b.Depth = Depth AND b.ParentId = ParentID;
