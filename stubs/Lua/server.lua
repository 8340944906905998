-- Stand-in for the game's server: answers the triple game's requests from the local player.
local registry = require "wrap.registry"

local M = {}

local awards = { [1001] = 0, [1002] = 0, [1003] = 1, [1004] = 10, [1005] = 5000 }

function M.RequestGameProp()
    return {}
end

function M.RequestOpenBox(n)
    local e = math.random(1001, 1005)
    return { event = e, value = awards[e] }
end

function M.RequestGameStep(board, score, gold, reducePower)
    local b = {}
    for i = 1, board.Count do
        b[i] = board[i - 1]
    end
    registry.player.game_board = b
    registry.player.game_score = registry.player.game_score + score
    return {}
end

function M.RequestSetStamina()
    registry.player.stamina = 50
    return {}
end

return M
